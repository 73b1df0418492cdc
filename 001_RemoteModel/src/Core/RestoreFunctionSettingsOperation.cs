/*
 * Restores device settings saved in a file onto the devices on the bus, one device at a time,
 * moved forward by the send, receive and timeout callbacks of BaseOperation. The constructor reads
 * the file into two parallel lists, settings and addresses. They are grouped as Telrovex first,
 * then Multisense detectors, displays and one command module, with a pending count per group, and
 * _currentIndexAddress walks both lists. StartWriteManager starts the first group whose count is
 * above zero, so the group order must match the list order for the index to point at the right
 * entry. A Telrovex device is read with a get function poll and then written with one put poll; a
 * Multisense device goes through open session, read all parameters, puts for the changed ids,
 * close, apply and an optional query. Each finished or skipped device decrements its group count
 * and advances the index, and the operation usually ends when all counts are zero, reporting
 * LastError and the ids whose put failed.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using RemoteModel.Helpers;
using RemoteModel.Business;
using RemoteModel.Exceptions;
using RemoteModel.Communications;
using RemoteModel.Model;
using SenseNET;

namespace RemoteModel.Core
{
    /// <summary>
    /// This class represents the Restore Function Settings operation. This operation allow us to 
    /// set the same settings values in different devices of the system.
    /// </summary>
    public class RestoreFunctionSettingsOperation : BaseOperation
    {
        #region Constants
        private const int AllParameters = 0;
        #endregion

        #region Properties
        /// <summary>
        /// Access code given by the caller, or -1 when none was given; MergeWithDevice writes it
        /// into detectors that have an access code and otherwise keeps the code the device
        /// reported.
        /// </summary>
        private int _password;
        /// <summary>
        /// Addresses of the devices to restore, in the same order as _settingsList;
        /// ReadSettingsFromAFile fills both lists together, and both are read at
        /// _currentIndexAddress.
        /// </summary>
        private List<byte> _devicesAddressList;
        /// <summary>
        /// Settings read from the file, one per address; MergeWithDevice changes an entry in place
        /// just before it is written to its device.
        /// </summary>
        private List<RemoteModel.Model.DeviceSettings> _settingsList;
        private int _asSettings;                        // Number of Telrovex settings pending to restore.
        /// <summary>
        /// Number of Multisense detector settings pending to restore.
        /// </summary>
        private int _msDetectorSettings;
        private int _msDisplaySettings;                 // Number of Multisense Display settings pending to restore.
        private int _msCMDSettings;                     // Number of Multisense CMD settings pending to restore.
        /// <summary>
        /// Shared by every group: each finished or skipped device moves it on by one, so it stays
        /// on the right entry only while the groups run in the order the lists were built.
        /// </summary>
        private byte _currentIndexAddress;                // Index to access to address list.
        /// <summary>
        /// Settings to write to the current device, in protocol form: the file's values merged with
        /// the device's by MergeWithDevice. The put polls are built from it.
        /// </summary>
        private SenseNET.DeviceSettings _newSenseNETSettings;
        /// <summary>
        /// Ids of the Multisense settings that differ between _newSenseNETSettings and the device's
        /// own, filled by AreSettingChanges and cleared by StartMultisense for each device.
        /// </summary>
        private List<int> _changedId;
        /// <summary>
        /// Position in _changedId of the id whose put is in flight; it is reset to zero when a
        /// device's settings have been read.
        /// </summary>
        private int _indexId;
        /// <summary>
        /// Ids whose put was rejected or timed out, gathered across all devices;
        /// OnOperationFinished gets them when the list is not empty, and the command module branch
        /// checks it for DeviceTCPParameters.
        /// </summary>
        private List<int> _putKOCollection;
        /// <summary>
        /// Which device group is being restored; StartWriteManager and GetNextRestoreState choose
        /// it in the order Telrovex, detector, display, command module.
        /// </summary>
        private RestoringState _restoringState;
        /// <summary>
        /// Step within the current device: ReadingSettings then WritingSettings for Telrovex;
        /// EstablishingSession, ReadingSettings, WritingSettings, ClosingSession, ApplyingChanges
        /// and Querying for Multisense.
        /// </summary>
        private SettingsState _writeSettingsState;      // Variable for manage the available state.
        #endregion

        #region Private properties
        /// <summary>
        /// Last error met on any device, passed to OnOperationFinished when the operation ends.
        /// Later errors replace earlier ones, and most failures only skip one device and set this.
        /// </summary>
        private Exception LastError { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="repository">Pointer to repository object.</param>
        /// <param name="comManager">Pointer to communications manager object.</param>
        /// <param name="timeoutTimer">Pointer to timeout timer object.</param>
        /// <param name="filePath">Path of the file placed in the archive system.</param>
        /// <param name="password">Access code (in case of a Device CODE file)</param>
        public RestoreFunctionSettingsOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, string filePath, int? password)
            : base()
        {
            // The dependencies go into the fields inherited from BaseOperation, which all the
            // handlers below use.
            this.Operation = MainState.RestoringFunctionSettings;
            this._comManager = comManager;
            this._timeoutTimer = timeoutTimer;
            this._repository = repository;

            // Just for the Security Sentry case; no password is the same as -1.
            this._password = password ?? -1;

            // Created here so StartWriteManager can check the failure list even when the file
            // could not be read.
            this._putKOCollection = new List<int>();
            this._changedId = new List<int>();
            this.LastError = null;

            // Method which read the board settings on a file.
            this._currentIndexAddress = 0;
            // Must exist before ReadSettingsFromAFile, which appends to it; when reading fails it
            // stays empty.
            this._devicesAddressList = new List<byte>();

            // A read failure is kept instead of thrown, so the object is still constructed, the
            // counters remain zero and Start finishes with this error.
            try
            {
                ReadSettingsFromAFile(filePath);
            }
            catch (Exception e)
            {
                LastError = e;
            }

            CalculateReceptionProgressPercentage(this._currentIndexAddress, this._devicesAddressList.Count - 1);
        }
        #endregion

        #region Base Operation Implementation
        /// <summary>
        /// Perform operation.
        /// </summary>
        public override void Start()
        {
            // With no pending count, as after an empty file or a read failure, StartWriteManager
            // finishes at once with LastError.
            StartWriteManager();
        }

        /// <summary>
        /// Handle messages sent.
        /// </summary>
        /// <param name="message">message sent.</param>
        public override void HandleMessageSent(byte[] message)
        {
            // A sent notification is expected only right after a poll; in any other command state
            // the call is logged and ignored.
            if (_commandState != CommandState.SendingCommand)
            {
                // Unexpected message received.
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageSent", "Unexpected message sent.");
                return;
            }

            // The timer that guarded the send is replaced below by a response timer chosen per
            // group.
            _timeoutTimer.Stop();
            switch (_restoringState)
            {
                case RestoringState.RestoringTelrovex:
                    // HandleMessageReceived handles only the reply to the read, so after the put
                    // this 3 s timer expiring is what moves on to the next device. With the 200 ms
                    // sleep in HandleTimeoutExpired, each Telrovex device takes about 3.2 s.
                    _timeoutTimer.Start(3000);
                    _commandState = CommandState.WaitingForResponse;
                    break;

                case RestoringState.RestoringMultisenseDetector:
                    HandleMessageSentMultisenseDetector();
                    break;

                case RestoringState.RestoringMultisenseDisplay:
                    HandleMessageSentMultisenseDisplay();
                    break;

                case RestoringState.RestoringMultisenseCMD:
                    HandleMessageSentMultisenseCMD();
                    break;

                case RestoringState.Idle:
                default:
                    // A sent notification while idle ends the operation: the index is advanced and
                    // the progress reported before finishing with LastError.
                    ++_currentIndexAddress;
                    CalculateReceptionProgressPercentage(_currentIndexAddress - 1, _devicesAddressList.Count);
                    OnOperationFinished(this.Operation, LastError);
                    break;
            }
        }

        /// <summary>
        /// Method for handle timeout expired of restoring settings operation.
        /// </summary>
        public override void HandleTimeoutExpired()
        {
            // Only the Telrovex branches set this; the Multisense handlers call StartWriteManager
            // themselves.
            bool nextRestoringState = false;
            // The calling thread is paused for 200 ms before any state change, on every timeout
            // and also when HandleMessageReceived falls through to this method.
            Thread.Sleep(200);

            // A Telrovex device whose settings did not come back is left as it is.
            if (_restoringState == RestoringState.RestoringTelrovex && _writeSettingsState == SettingsState.ReadingSettings)
            {
                // Counts the device as done and moves to the next entry. This happens only in
                // ReadingSettings, because once the write starts PutTelrovex has already done
                // both.
                LastError = new TimeoutRemoteModelException();
                --_asSettings;
                ++_currentIndexAddress;
            }

            // The command state is still SendingCommand when HandleMessageSent has not yet moved
            // it to WaitingForResponse; both branches lead to the same handling for each group.
            switch (base._commandState)
            {
                case CommandState.SendingCommand:
                    switch (_restoringState)
                    {
                        // Covers a Telrovex put that was not confirmed as sent, and a null put
                        // poll from PutTelrovex, where nothing was sent and the 3 s timer it
                        // started ends the device here.
                        case RestoringState.RestoringTelrovex:
                            CalculateReceptionProgressPercentage(_currentIndexAddress, _devicesAddressList.Count);
                            GetNextRestoreState();
                            nextRestoringState = true;
                            break;

                        // For Multisense the step within the device, not the command state,
                        // decides the recovery in HandleTimeoutExpiredMultisense.
                        case RestoringState.RestoringMultisenseCMD:
                            HandleTimeoutExpiredMultisense(ModuLaserType.CMD);
                            break;

                        case RestoringState.RestoringMultisenseDetector:
                            HandleTimeoutExpiredMultisense(ModuLaserType.Detector);
                            break;

                        case RestoringState.RestoringMultisenseDisplay:
                            HandleTimeoutExpiredMultisense(ModuLaserType.Display);
                            break;
                    }
                    break;

                case CommandState.WaitingForResponse:
                    switch (_restoringState)
                    {
                        // Usual end of an Telrovex write. The device was already counted and
                        // indexed in PutTelrovex, so only the next state is chosen here.
                        case RestoringState.RestoringTelrovex:
                            CalculateReceptionProgressPercentage(_currentIndexAddress, _devicesAddressList.Count);
                            GetNextRestoreState();
                            nextRestoringState = true;
                            break;

                        case RestoringState.RestoringMultisenseCMD:
                            HandleTimeoutExpiredMultisense(ModuLaserType.CMD);
                            break;

                        case RestoringState.RestoringMultisenseDetector:
                            HandleTimeoutExpiredMultisense(ModuLaserType.Detector);
                            break;

                        case RestoringState.RestoringMultisenseDisplay:
                            HandleTimeoutExpiredMultisense(ModuLaserType.Display);
                            break;
                    }
                    break;

                // Idle or any other command state: nothing is moved on, so the operation waits for
                // the next callback.
                default:
                    DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleTimeoutExpired", "Unexpected timeout in Multisense/Telrovex restoring settings operation.");
                    break;
            }

            if (nextRestoringState)
                StartWriteManager();
        }

        /// <summary>
        /// Method for handle received messages.
        /// </summary>
        /// <param name="message">message received.</param>
        /// <param name="nack">NACKErrorCode.</param>
        public override void HandleMessageReceived(byte[] message, PCInterfaceProtocol.NACKErrorCode? nack)
        {
            // There is no case for Idle, so a reply that arrives after the last device is ignored.
            switch (_restoringState)
            {
                // Only the reply to the read is handled; the put has none.
                case RestoringState.RestoringTelrovex:
                    if (_writeSettingsState != SettingsState.ReadingSettings)
                        break;
                    try
                    {
                        // The reply must be a valid frame and the get function response from the
                        // device being read; anything else reaches the HandleTimeoutExpired call
                        // below the try.
                        if (SenseNETProtocol.IsValidMsg(message) && SenseNETProtocol.IsExpectedMsg(Command.GetFunction, _commandDevice.Address, message))
                        {
                            // The break inside the try leaves the switch, so a handled reply skips
                            // the HandleTimeoutExpired call below.
                            PutTelrovex(message);
                            break;
                        }
                    }
                    catch (SenseNETProtocolException ex)
                    {
                        // A decode error is logged and then treated like a wrong reply.
                        DebugTrace.WriteLine(DebugTrace.TraceType.Exception, ToString(), "HandleMessageReceived", "SenseNETProtocolException catched in Telrovex settings response processing. Exception: " + ex.Message);
                    }
                    // Core stopped the timer on this reply; any other reply ends the read as its
                    // timeout does, leaving the device as it is.
                    HandleTimeoutExpired();
                    break;

                case RestoringState.RestoringMultisenseDetector:
                    HandleMessageReceivedMultisense(message, nack, ModuLaserType.Detector);
                    break;

                case RestoringState.RestoringMultisenseDisplay:
                    HandleMessageReceivedMultisense(message, nack, ModuLaserType.Display);
                    break;

                case RestoringState.RestoringMultisenseCMD:
                    HandleMessageReceivedMultisense(message, nack, ModuLaserType.CMD);
                    break;
            }
        }

        #endregion

        #region Private methods
        private void StartWriteManager()
        {
            // The groups are tried in the same order ReadSettingsFromAFile filled the lists.
            // Example: 2 Telrovex entries and 1 detector take indexes 0, 1 and 2; the detector
            // starts at index 2 once _asSettings has dropped to zero.
            if (_asSettings > 0)
            {
                _restoringState = RestoringState.RestoringTelrovex;
                StartTelrovex();
            }
            else if (_msDetectorSettings > 0)
            {
                _restoringState = RestoringState.RestoringMultisenseDetector;
                StartMultisense();
            }
            else if (_msDisplaySettings > 0)
            {
                _restoringState = RestoringState.RestoringMultisenseDisplay;
                StartMultisense();
            }
            else if (_msCMDSettings > 0)
            {
                _restoringState = RestoringState.RestoringMultisenseCMD;
                StartMultisense();
            }
            else
            {
                // All counts are zero. The index is advanced once more before the final progress
                // report.
                _restoringState = RestoringState.Idle;
                ++_currentIndexAddress;
                CalculateReceptionProgressPercentage(_currentIndexAddress - 1, _devicesAddressList.Count - 1);
                // The put failures are passed only when there are some; LastError is passed in
                // both calls.
                if (_putKOCollection.Count.Equals(0))
                {
                    OnOperationFinished(this.Operation, LastError);
                }
                else
                {
                    OnOperationFinished(this.Operation, _putKOCollection, LastError);
                }
            }
        }

        /// <summary>
        /// Method for start the WriteTelrovex part of the operation. The device's settings are read
        /// first; PutTelrovex writes the file's settings when they come back.
        /// </summary>
        private void StartTelrovex()
        {
            // Without a reply, the expiry in ReadingSettings state moves on to the next device.
            _timeoutTimer.Start(3000);

            // The repository device at the current address supplies the address for the poll and,
            // in PutTelrovex, the device type and kind used to decode the reply.
            _commandDevice = _repository.GetDevice(_devicesAddressList[_currentIndexAddress]);
            _commandState = CommandState.SendingCommand;
            // While in ReadingSettings, HandleMessageReceived acts on a reply and
            // HandleTimeoutExpired skips the device.
            _writeSettingsState = SettingsState.ReadingSettings;
            // Asks for every function from the first to the last valid id, so the comparison in
            // PutTelrovex covers them all.
            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateTelrovexGetFunctionPoll(_commandDevice.Address, FuncID.FIRST_VALID_FUNCTION, FuncID.LAST_VALID_FUNCTION));
        }

        /// <summary>
        /// Writes to the current Telrovex device the functions where the file's settings differ
        /// from the ones it has now.
        /// </summary>
        /// <param name="message">The device's get function response.</param>
        private void PutTelrovex(byte[] message)
        {
            // Restarts the 3 s window for the put; whether or not the send is confirmed, the
            // expiry moves on to the next device.
            _timeoutTimer.Stop();
            _timeoutTimer.Start(3000);

            SenseNET.DeviceSettings deviceSettings;
            // The reply is decoded, with a flag that tells whether the device is a detector, and
            // turned into a model of the device's current settings for its device type.
            RemoteModel.Model.DeviceSettings device = SenseNETProtocolToModelConverter.ConvertTelrovexSettings(SenseNETMessageDecoding.DecodeTelrovexGetFunctionResponse(message, _commandDevice is Detector), _commandDevice.Settings.DevInfo.DeviceType);
            // Must run before _currentIndexAddress is post-incremented below, because
            // MergeWithDevice reads the file entry at that index.
            _newSenseNETSettings = MergeWithDevice(device, ModelToSenseNETProtocolConverter.ConvertTelrovexSettings, out deviceSettings);

            List<FuncID> idList = new List<FuncID>();
            // Fills idList with the function ids whose values differ between the merged file
            // settings and the device's, so only those are written.
            SenseNETProtocol.AreSettingChanges(_newSenseNETSettings, deviceSettings, idList);

            _commandState = CommandState.SendingCommand;
            _writeSettingsState = SettingsState.WritingSettings;
            // The device counts as done as soon as the put is built, whatever the result of the
            // write.
            --_asSettings;
            
            // The index is post-incremented here, so by the time the poll is sent
            // _currentIndexAddress already points at the next device. No Telrovex response
            // advances it again.
            byte[] putFunctionCommand = SenseNETMessageEncoding.CreateTelrovexPutFunctionPoll(_devicesAddressList[_currentIndexAddress++], _newSenseNETSettings, idList);
            // When no poll is built nothing is sent, and the timer started above ends the device
            // through the SendingCommand branch of HandleTimeoutExpired.
            if (putFunctionCommand != null)
            {
                _comManager.SendSenseNETMessage(putFunctionCommand);
            }
        }

        /// <summary>
        /// The file's settings for the current device in protocol form, with what the file does not
        /// hold (XmlIgnore in the model) taken from the settings the device has now: the clock, the
        /// programmed isolate, the access code, and a command module's or display's matrix, bus
        /// map, passwords, e-mail and BMS link (its protocol stays the file's). A display also
        /// keeps its own TCP/IP, which the file holds, so the link the restore runs on stays. A
        /// password (-1: none) is set as access code on the detectors that have one, never on
        /// command modules.
        /// </summary>
        /// <param name="device">Settings read from the device.</param>
        /// <param name="convert">Model to protocol converter of the bus.</param>
        /// <param name="deviceSettings">The device's settings in protocol form.</param>
        private SenseNET.DeviceSettings MergeWithDevice(RemoteModel.Model.DeviceSettings device, Func<RemoteModel.Model.DeviceSettings, SenseNET.DeviceSettings> convert, out SenseNET.DeviceSettings deviceSettings)
        {
            // The device's protocol settings are converted before the device model is changed
            // below, so they keep the values the device reported and serve as the baseline for
            // AreSettingChanges.
            deviceSettings = convert(device);
            // The entry is changed in place, so any later read of this list entry sees the merged
            // values.
            RemoteModel.Model.DeviceSettings file = _settingsList[_currentIndexAddress];
            // The device's clock always replaces the file's.
            file.DevTime = device.DevTime;
            // The programmed isolate is copied only when both sides have action settings of the
            // same kind.
            if (file.DevActions is RemoteModel.Model.DeviceActionsTelrovex && device.DevActions is RemoteModel.Model.DeviceActionsTelrovex)
                ((RemoteModel.Model.DeviceActionsTelrovex)file.DevActions).ProgrammedIsolate = ((RemoteModel.Model.DeviceActionsTelrovex)device.DevActions).ProgrammedIsolate;
            if (file.DevActions is RemoteModel.Model.DeviceActionsMultisenseDisplay && device.DevActions is RemoteModel.Model.DeviceActionsMultisenseDisplay)
                ((RemoteModel.Model.DeviceActionsMultisenseDisplay)file.DevActions).ProgrammedIsolate = ((RemoteModel.Model.DeviceActionsMultisenseDisplay)device.DevActions).ProgrammedIsolate;

            // Null unless both sides are detector settings with a Telrovex miscellaneous part;
            // only then is the access code set.
            var fileMiscellaneous = (file as RemoteModel.Model.DetectorSettings)?.DevMiscellaneous as RemoteModel.Model.DeviceMiscellaneousTelrovex;
            var deviceMiscellaneous = (device as RemoteModel.Model.DetectorSettings)?.DevMiscellaneous as RemoteModel.Model.DeviceMiscellaneousTelrovex;
            if (fileMiscellaneous != null && deviceMiscellaneous != null)
                fileMiscellaneous.AccessCode = _password != -1 ? _password : deviceMiscellaneous.AccessCode;

            // Both sides must be command module settings; then the matrix scan, passwords, bus
            // devices and scan progress come from the device.
            var fileModule = file as RemoteModel.Model.CommandModuleSettings;
            var deviceModule = device as RemoteModel.Model.CommandModuleSettings;
            if (fileModule != null && deviceModule != null)
            {
                fileModule.DevMatrixScan = deviceModule.DevMatrixScan;
                fileModule.DevPasswords = deviceModule.DevPasswords;
                // Only the bus devices and the scan progress are replaced; the rest of the file's
                // bus setup is kept.
                fileModule.DevBusSetup.BusDevices = deviceModule.DevBusSetup.BusDevices;
                fileModule.DevBusSetup.ScanProgress = deviceModule.DevBusSetup.ScanProgress;
            }

            var fileDisplay = file as RemoteModel.Model.MultisenseDisplaySettings;
            var deviceDisplay = device as RemoteModel.Model.MultisenseDisplaySettings;
            // Settings that are not display settings on both sides are converted here, without the
            // display steps.
            if (fileDisplay == null || deviceDisplay == null)
                return convert(file);
            fileDisplay.DevTCPIP = deviceDisplay.DevTCPIP;
            fileDisplay.DevEmail = deviceDisplay.DevEmail;
            // The file's BMS protocol goes into the device's BMS object first, and that object
            // then replaces the file's, so only the protocol comes from the file. deviceSettings
            // was converted before this, so a different protocol still shows as a change.
            deviceDisplay.DevBMS.Protocol = fileDisplay.DevBMS.Protocol;
            fileDisplay.DevBMS = deviceDisplay.DevBMS;
            return convert(file);
        }

        /// <summary>
        /// Method for start the WriteMultisense part of the operation.
        /// </summary>
        private void StartMultisense()
        {
            // The changed ids belong to one device, so they are cleared before each new session.
            _changedId.Clear();
            // Multisense steps allow 15 s per message, against 3 s for Telrovex.
            _timeoutTimer.Start(ResponseTimeout);
            _commandState = CommandState.SendingCommand;
            // Opening the session is the first step; its reply is handled in
            // HandleMessageReceivedMultisense under EstablishingSession.
            _writeSettingsState = SettingsState.EstablishingSession;
            // The device is looked up by the address at the current index, which the group order
            // in StartWriteManager has matched to the group being started.
            _commandDevice = _repository.GetDevice(_devicesAddressList[_currentIndexAddress]);
            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateConfigurationSessionPoll(_commandDevice.Address, ConfigurationSessionOperation.Open));
        }

        /// <summary>
        /// Method for set GetNextRestoreState.
        /// </summary>
        private void GetNextRestoreState()
        {
            // Sets only the state fields and sends nothing. Its callers follow it with
            // StartWriteManager, which picks the same group and sets the step again when it starts
            // the device.
            _writeSettingsState = SettingsState.EstablishingSession;
            if (_asSettings > 0)
            {
                _restoringState = RestoringState.RestoringTelrovex;
                // Telrovex gets WritingSettings here; StartTelrovex replaces it with
                // ReadingSettings when the next device starts.
                _writeSettingsState = SettingsState.WritingSettings;
            }
            else if (_msDetectorSettings > 0)
                _restoringState = RestoringState.RestoringMultisenseDetector;
            else if (_msDisplaySettings > 0)
                _restoringState = RestoringState.RestoringMultisenseDisplay;
            else if (_msCMDSettings > 0)
                _restoringState = RestoringState.RestoringMultisenseCMD;
            else
            {
                _restoringState = RestoringState.Idle;
                _writeSettingsState = SettingsState.Idle;
            }
        }

        /// <summary>
        /// Handle message sent for Multisense Detector.
        /// </summary>
        private void HandleMessageSentMultisenseDetector()
        {
            switch (_writeSettingsState)
            {
                // After each poll that expects a reply, the command state waits for it and the
                // timer gets a fresh ResponseTimeout.
                case SettingsState.EstablishingSession:
                case SettingsState.ReadingSettings:
                case SettingsState.WritingSettings:
                    _commandState = CommandState.WaitingForResponse;
                    _timeoutTimer.Stop();
                    _timeoutTimer.Start(ResponseTimeout);
                    break;

                // The apply poll was sent. No reply to it is awaited; the thread is blocked for
                // Timeouts.ApplyingChanges instead, and then the device is either queried or
                // finished.
                case SettingsState.ApplyingChanges:
                    _timeoutTimer.Stop();
                    Thread.Sleep(Timeouts.ApplyingChanges);

                    bool needVerification = false;
                    // A changed DetectorPromptOption leads to a QueryV3 poll, whose reply
                    // refreshes the repository's device info in CanProcessQueryV3Response.
                    foreach (int i in _changedId)
                    {
                        if (i.Equals((int)ProgrammableParameters.DetectorPromptOption))
                        {
                            needVerification = true;
                            break;
                        }
                    }

                    if (needVerification)
                    {
                        _commandState = CommandState.SendingCommand;
                        _writeSettingsState = SettingsState.Querying;
                        _timeoutTimer.Start(ResponseTimeout);
                        Thread.Sleep(200);
                        _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateQueryV3Poll(_commandDevice.Address));
                    }
                    else
                    {
                        // Done with this device: its count goes down, the index moves on and the
                        // next device or group is started.
                        _commandState = CommandState.Idle;
                        _writeSettingsState = SettingsState.Idle;
                        --_msDetectorSettings;
                        _currentIndexAddress++;
                        GetNextRestoreState();
                        StartWriteManager();
                    }
                    break;

                // The close poll was sent and its reply is not awaited either. Apply is sent only
                // when some setting was found to differ.
                case SettingsState.ClosingSession:
                    _timeoutTimer.Stop();
                    if (_changedId.Count > 0)
                    {
                        _commandState = CommandState.SendingCommand;
                        _timeoutTimer.Start(ResponseTimeout);
                        _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateConfigurationSessionPoll(_commandDevice.Address, ConfigurationSessionOperation.Apply));
                        _writeSettingsState = SettingsState.ApplyingChanges;
                    }
                    else
                    {
                        _commandState = CommandState.Idle;
                        _writeSettingsState = SettingsState.Idle;
                        --_msDetectorSettings;
                        _currentIndexAddress++;
                        GetNextRestoreState();
                        StartWriteManager();
                    }
                    break;

                // The query poll was sent; its reply or its timeout ends the device.
                case SettingsState.Querying:
                    _commandState = CommandState.WaitingForResponse;
                    _timeoutTimer.Stop();
                    _timeoutTimer.Start(ResponseTimeout);
                    break;
            }
        }

        /// <summary>
        /// Handle message sent for Multisense Display.
        /// </summary>
        private void HandleMessageSentMultisenseDisplay()
        {
            // Same steps as the detector handler, but the display count is decremented when a
            // device finishes.
            switch (_writeSettingsState)
            {
                case SettingsState.EstablishingSession:
                case SettingsState.ReadingSettings:
                case SettingsState.WritingSettings:
                    _commandState = CommandState.WaitingForResponse;
                    _timeoutTimer.Stop();
                    _timeoutTimer.Start(ResponseTimeout);
                    break;

                case SettingsState.ApplyingChanges:
                    _timeoutTimer.Stop();
                    Thread.Sleep(Timeouts.ApplyingChanges);

                    bool needVerification = false;
                    foreach (int i in _changedId)
                    {
                        if (i.Equals((int)ProgrammableParameters.DetectorPromptOption))
                        {
                            needVerification = true;
                            break;
                        }
                    }

                    if (needVerification)
                    {
                        _commandState = CommandState.SendingCommand;
                        _writeSettingsState = SettingsState.Querying;
                        _timeoutTimer.Start(ResponseTimeout);
                        Thread.Sleep(200);
                        _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateQueryV3Poll(_commandDevice.Address));
                    }
                    else
                    {
                        _commandState = CommandState.Idle;
                        _writeSettingsState = SettingsState.Idle;
                        --_msDisplaySettings;
                        _currentIndexAddress++;
                        GetNextRestoreState();
                        StartWriteManager();
                    }
                    break;

                case SettingsState.ClosingSession:
                    _timeoutTimer.Stop();
                    if (_changedId.Count > 0)
                    {
                        _commandState = CommandState.SendingCommand;
                        _timeoutTimer.Start(ResponseTimeout);
                        _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateConfigurationSessionPoll(_commandDevice.Address, ConfigurationSessionOperation.Apply));
                        _writeSettingsState = SettingsState.ApplyingChanges;
                    }
                    else
                    {
                        _commandState = CommandState.Idle;
                        _writeSettingsState = SettingsState.Idle;
                        --_msDisplaySettings;
                        _currentIndexAddress++;
                        GetNextRestoreState();
                        StartWriteManager();
                    }
                    break;

                case SettingsState.Querying:
                    _commandState = CommandState.WaitingForResponse;
                    _timeoutTimer.Stop();
                    _timeoutTimer.Start(ResponseTimeout);
                    break;
            }
        }

        /// <summary>
        /// Handle message for Multisense CMD.
        /// </summary>
        private void HandleMessageSentMultisenseCMD()
        {
            // Same steps as the detector handler, except that a changed DeviceTCPParameters id can
            // end the whole operation right after the apply.
            switch (_writeSettingsState)
            {
                case SettingsState.EstablishingSession:
                case SettingsState.ReadingSettings:
                case SettingsState.WritingSettings:
                    _commandState = CommandState.WaitingForResponse;
                    _timeoutTimer.Stop();
                    _timeoutTimer.Start(ResponseTimeout);
                    break;

                case SettingsState.ApplyingChanges:
                    _timeoutTimer.Stop();
                    Thread.Sleep(Timeouts.ApplyingChanges);

                    // Looks for DeviceTCPParameters among the changed ids; when it is found, the
                    // return below skips the query check that follows.
                    foreach (int i in _changedId)
                    {
                        if (i.Equals((int)ProgrammableParameters.DeviceTCPParameters))
                        {
                            bool dmHaveTheSameParams = true;
                            // The new address counts as taken only when its put did not fail.
                            if (_putKOCollection.Contains((int)ProgrammableParameters.DeviceTCPParameters))
                                dmHaveTheSameParams = false;

                            if (dmHaveTheSameParams)
                            {
                                _writeSettingsState = SettingsState.Idle;
                                _commandState = CommandState.Idle;
                                // The address and port come from the settings entry at the current
                                // index, which MergeWithDevice has changed in place. The cast
                                // needs that entry to be display settings.
                                IPAddress ipAddress = ((RemoteModel.Model.MultisenseDisplaySettings)_settingsList[_currentIndexAddress]).DevTCPIP.IpAddress;
                                int port = ((RemoteModel.Model.MultisenseDisplaySettings)_settingsList[_currentIndexAddress]).DevTCPIP.TCPPort;
                                CalculateReceptionProgressPercentage(_currentIndexAddress, _devicesAddressList.Count);
                                ++_currentIndexAddress;

                                // Before that, all changes was applied. IP Address TCP/IP CMD is the main IP.
                                if (_putKOCollection.Count > 0)
                                {
                                    // The operation ends here without StartWriteManager and
                                    // without decrementing the count, and reports the address and
                                    // port. The command module group holds at most one device and
                                    // runs last, so no device is left behind.
                                    OnOperationFinished(this.Operation, _putKOCollection, ipAddress, port);
                                }
                                else
                                {
                                    // The cast selects the same overload as above, with a null
                                    // list because no put failed.
                                    OnOperationFinished(this.Operation, (List<int>)null, ipAddress, port);
                                }
                            }
                            else
                            {
                                // The address put failed, so the device is finished as usual and
                                // the operation goes on.
                                _commandState = CommandState.Idle;
                                _writeSettingsState = SettingsState.Idle;
                                _msCMDSettings--;
                                _currentIndexAddress++;
                                GetNextRestoreState();
                                StartWriteManager();
                            }

                            return;
                        }
                    }

                    bool needVerification = false;
                    foreach (int i in _changedId)
                    {
                        if (i.Equals((int)ProgrammableParameters.DetectorPromptOption))
                        {
                            needVerification = true;
                            break;
                        }
                    }

                    if (needVerification)
                    {
                        _commandState = CommandState.SendingCommand;
                        _writeSettingsState = SettingsState.Querying;
                        _timeoutTimer.Start(ResponseTimeout);
                        Thread.Sleep(200);
                        _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateQueryV3Poll(_commandDevice.Address));
                    }
                    else
                    {
                        _commandState = CommandState.Idle;
                        _writeSettingsState = SettingsState.Idle;
                        --_msCMDSettings;
                        _currentIndexAddress++;
                        GetNextRestoreState();
                        StartWriteManager();
                    }
                    break;

                case SettingsState.ClosingSession:
                    _timeoutTimer.Stop();
                    if (_changedId.Count > 0)
                    {
                        _commandState = CommandState.SendingCommand;
                        _timeoutTimer.Start(ResponseTimeout);
                        _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateConfigurationSessionPoll(_commandDevice.Address, ConfigurationSessionOperation.Apply));
                        _writeSettingsState = SettingsState.ApplyingChanges;
                    }
                    else
                    {
                        _commandState = CommandState.Idle;
                        _writeSettingsState = SettingsState.Idle;
                        --_msCMDSettings;
                        _currentIndexAddress++;
                        GetNextRestoreState();
                        StartWriteManager();
                    }
                    break;
            }
        }

        /// <summary>
        /// Method for handle received messages.
        /// </summary>
        /// <param name="message">message received.</param>
        /// <param name="nack">NACKErrorCode.</param>
        /// <param name="type">Module type.</param>
        private void HandleMessageReceivedMultisense(byte[] message, PCInterfaceProtocol.NACKErrorCode? nack, ModuLaserType type)
        {
            try
            {
                // Any NACK drops the current device at whatever step it is in. Its count goes down
                // and the next device starts, without setting LastError and without closing the
                // session.
                if (nack != null)
                {
                    if (type.Equals(ModuLaserType.Detector))
                        --_msDetectorSettings;
                    else if (type.Equals(ModuLaserType.Display))
                        --_msDisplaySettings;
                    else
                        --_msCMDSettings;
                    CalculateReceptionProgressPercentage(_currentIndexAddress, _devicesAddressList.Count - 1);
                    _currentIndexAddress++;
                    GetNextRestoreState();
                    StartWriteManager();
                    return;
                }

                switch (_writeSettingsState)
                {
                    case SettingsState.EstablishingSession:
                        // The reply to the open session poll decides whether the device can be
                        // configured; a refused open skips the device.
                        if (!SenseNETMessageDecoding.DecodeConfigurationSessionResponse(message))
                        {
                            LastError = new ConfigurationSessionRemoteModelException("Error opening configuration session", ConfigurationSessionRemoteModelException.OperationType.Open);

                            if (type.Equals(ModuLaserType.Detector))
                                --_msDetectorSettings;
                            else if (type.Equals(ModuLaserType.Display))
                                --_msDisplaySettings;
                            else
                                --_msCMDSettings;

                            _currentIndexAddress++;
                            CalculateReceptionProgressPercentage(_currentIndexAddress, _devicesAddressList.Count);
                            GetNextRestoreState();
                            StartWriteManager();
                            return;
                        }

                        // Once the session is open, the device's settings are read.
                        _commandState = CommandState.SendingCommand;
                        _writeSettingsState = SettingsState.ReadingSettings;
                        _timeoutTimer.Start(ResponseTimeout);
                        // Asks for all programmable parameters in one poll.
                        _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateMultisenseProgrammableFunctionPoll(_commandDevice.Address, ProgrammableParameters.ALL_PARAMETERS));
                        break;

                    case SettingsState.ReadingSettings:
                        if (!SenseNETProtocol.IsValidMsg(message) || !SenseNETProtocol.IsExpectedMsg(Command.MULTISENSE_PROGRAMMABLE_FUNCTION_GET, _commandDevice.Address, message))
                        {
                            // Nothing is written to a device whose settings did not come back.
                            LastError = new ResponseProcessingRemoteModelException();
                            CloseSession();
                            break;
                        }

                        // The settings are converted from the entry at the current index, merged
                        // with the device's.
                        SenseNET.DeviceSettings deviceSettings;
                        // The device type from the repository selects how the reply is decoded and
                        // converted.
                        DeviceType deviceType = _commandDevice.Settings.DevInfo.DeviceType;
                        RemoteModel.Model.DeviceSettings device = SenseNETProtocolToModelConverter.ConvertMultisenseSettings(SenseNETMessageDecoding.DecodeMultisenseGetProgrammableFunctionsResponse(message, ProgrammableParameters.ALL_PARAMETERS, deviceType), deviceType);
                        _newSenseNETSettings = MergeWithDevice(device, ModelToSenseNETProtocolConverter.ConvertMultisenseSettings, out deviceSettings);
                        // The writes start from the first changed id.
                        _indexId = 0;

                        // Settings ids that differ from the device's are written one per poll, in
                        // the order AreSettingChanges returns them. Each reply moves _indexId on
                        // in the WritingSettings case. With none, the session is closed.
                        if (!SenseNETProtocol.AreSettingChanges(_newSenseNETSettings, deviceSettings, _changedId))
                        {
                            CloseSession();
                            break;
                        }
                        _commandState = CommandState.SendingCommand;
                        _writeSettingsState = SettingsState.WritingSettings;
                        _timeoutTimer.Start(ResponseTimeout);
                        // The first changed id is written whatever its value; the ESD skip below
                        // applies only to the ids after it.
                        _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateMultisensePutFunctionPoll(_commandDevice.Address, (byte)(_changedId[_indexId]), _newSenseNETSettings, _commandDevice.Settings.DevInfo.DeviceType));
                        break;

                    case SettingsState.WritingSettings:
                        // A bad or mismatched reply does not stop the writes: the id is recorded
                        // in _putKOCollection and the next one is sent.
                        if (!CanProcessPutFunctionResponse(message))
                        {
                            _putKOCollection.Add(_changedId[_indexId]);
                        }

                        ++_indexId;
                        // Ids in this ESD list are passed over and get no put poll from this loop.
                        // Example: changed ids [A, ESD_AlarmLevel_1, ESD_PrealarmLevel_3, B] put
                        // A, skip indexes 1 and 2, then put B; after B's reply _indexId is 4 and
                        // the session is closed. Skipped ids are never added to _putKOCollection.
                        while (_indexId < _changedId.Count)
                        {
                            if (((byte)(_changedId[_indexId]) == (byte)FuncID.ESD_LightVerification_1) ||
                                ((byte)(_changedId[_indexId]) == (byte)FuncID.ESD_SmokeVerification_2) ||
                                ((byte)(_changedId[_indexId]) == (byte)FuncID.ESD_Coincidence_1) ||
                                ((byte)(_changedId[_indexId]) == (byte)FuncID.ESD_DiffStabilization_1) ||
                                ((byte)(_changedId[_indexId]) == (byte)FuncID.ESD_DiffEnvCorrection_3) ||
                                ((byte)(_changedId[_indexId]) == (byte)FuncID.ESD_AlarmLevel_1) ||
                                ((byte)(_changedId[_indexId]) == (byte)FuncID.ESD_AlarmHoldDelay_2) ||
                                ((byte)(_changedId[_indexId]) == (byte)FuncID.ESD_PrealarmLevel_3) ||
                                ((byte)(_changedId[_indexId]) == (byte)FuncID.ESD_PrealarmHoldDelay_4) ||
                                ((byte)(_changedId[_indexId]) == (byte)FuncID.ESD_DiffEnvSave_5))
                            {
                                ++_indexId;
                            }
                            else
                            {
                                break;
                            }
                        }

                        if (_indexId < _changedId.Count)
                        {
                            _commandState = CommandState.SendingCommand;
                            _timeoutTimer.Start(ResponseTimeout);
                            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateMultisensePutFunctionPoll(_commandDevice.Address, (byte)(_changedId[_indexId]), _newSenseNETSettings, _commandDevice.Settings.DevInfo.DeviceType));
                        }
                        else
                        {
                            CloseSession();
                        }
                        break;

                    // Whether the query decodes or not, the device is finished afterwards; a
                    // failure is only logged.
                    case SettingsState.Querying:
                        try
                        {
                            if (!CanProcessQueryV3Response(message))
                            {
                                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageReceivedMultisense", "Some error has ocurred during the query decodification. Device address: " + _commandDevice.Address);
                            }
                        }
                        catch (SenseNETProtocolException ex)
                        {
                            DebugTrace.WriteLine(DebugTrace.TraceType.Exception, ToString(), "HandleMessageReceivedMultisense", "SenseNETProtocolException catched in Query response processing. Exception: " + ex.Message);
                        }
                        _commandState = CommandState.Idle;
                        _writeSettingsState = SettingsState.Idle;

                        if (type.Equals(ModuLaserType.Detector))
                            --_msDetectorSettings;
                        else if (type.Equals(ModuLaserType.Display))
                            --_msDisplaySettings;
                        else
                            --_msCMDSettings;

                        _currentIndexAddress++;
                        CalculateReceptionProgressPercentage(_currentIndexAddress, _devicesAddressList.Count);
                        GetNextRestoreState();
                        StartWriteManager();
                        break;
                }
            }
            catch (SenseNETProtocolException ex)
            {
                // A decode exception anywhere above ends the whole operation at once with a
                // response processing error. Remaining devices are not started, and neither
                // LastError nor _putKOCollection is passed.
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, ToString(), "HandleMessageReceivedMultisense", "SenseNETProtocolException catched in restore multisense settings response processing. Exception: " + ex.Message);
                _commandState = CommandState.Idle;
                OnOperationFinished(this.Operation, new ResponseProcessingRemoteModelException());
            }
        }

        /// <summary>
        /// Method for handle timeout.
        /// </summary>
        private void HandleTimeoutExpiredMultisense(ModuLaserType type)
        {
            // Each step has its own recovery: a lost open, apply, close or query skips the device,
            // a lost put moves to the next id, and a lost read still closes the session.
            switch (_writeSettingsState)
            {
                // No session was opened, so nothing is closed before moving to the next device.
                case SettingsState.EstablishingSession:
                    LastError = new ConfigurationSessionRemoteModelException("Error opening configuration session.", ConfigurationSessionRemoteModelException.OperationType.Open);

                    if (type == ModuLaserType.Detector)
                        --_msDetectorSettings;
                    else if (type == ModuLaserType.Display)
                        --_msDisplaySettings;
                    else
                        --_msCMDSettings;

                    ++_currentIndexAddress;
                    CalculateReceptionProgressPercentage(_currentIndexAddress, _devicesAddressList.Count);
                    GetNextRestoreState();
                    StartWriteManager();
                    break;

                case SettingsState.WritingSettings:
                    // The id being written is recorded as failed and the next id is sent; this
                    // path passes over no ESD ids.
                    _putKOCollection.Add(_changedId[_indexId]);
                    _indexId++;
                    if (_indexId < _changedId.Count)
                    {
                        _commandState = CommandState.SendingCommand;
                        _timeoutTimer.Start(ResponseTimeout);
                        _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateMultisensePutFunctionPoll(_commandDevice.Address, (byte)(_changedId[_indexId]), _newSenseNETSettings, _commandDevice.Settings.DevInfo.DeviceType));
                    }
                    else
                    {
                        CloseSession();
                    }
                    break;

                // The apply step timed out, so the device is skipped without a query.
                case SettingsState.ApplyingChanges:
                    LastError = new ConfigurationSessionRemoteModelException("Error applying changes in configuration session.", ConfigurationSessionRemoteModelException.OperationType.Apply);

                    if (type.Equals(ModuLaserType.Detector))
                        --_msDetectorSettings;
                    else if (type.Equals(ModuLaserType.Display))
                        --_msDisplaySettings;
                    else
                        --_msCMDSettings;

                    ++_currentIndexAddress;
                    CalculateReceptionProgressPercentage(_currentIndexAddress, _devicesAddressList.Count);
                    GetNextRestoreState();
                    StartWriteManager();
                    break;

                // The close timed out, so no apply is sent for this device.
                case SettingsState.ClosingSession:
                    LastError = new ConfigurationSessionRemoteModelException("Error closing configuration session.", ConfigurationSessionRemoteModelException.OperationType.Close);

                    if (type == ModuLaserType.Detector)
                        --_msDetectorSettings;
                    else if (type == ModuLaserType.Display)
                        --_msDisplaySettings;
                    else
                        --_msCMDSettings;

                    ++_currentIndexAddress;
                    CalculateReceptionProgressPercentage(_currentIndexAddress, _devicesAddressList.Count);
                    GetNextRestoreState();
                    StartWriteManager();
                    break;

                // A lost query reply only skips the device; LastError is not set.
                case SettingsState.Querying:
                    if (type.Equals(ModuLaserType.Detector))
                        --_msDetectorSettings;
                    else if (type.Equals(ModuLaserType.Display))
                        --_msDisplaySettings;
                    else
                        --_msCMDSettings;

                    ++_currentIndexAddress;
                    CalculateReceptionProgressPercentage(_currentIndexAddress, _devicesAddressList.Count);
                    GetNextRestoreState();
                    StartWriteManager();
                    break;

                case SettingsState.ReadingSettings:
                    // The device's settings did not come back: nothing is written to it.
                    LastError = new TimeoutRemoteModelException();
                    CloseSession();
                    break;
            }
        }

        /// <summary>
        /// Closes the configuration session of the current Multisense device; HandleMessageSent
        /// then applies the changes, if any.
        /// </summary>
        private void CloseSession()
        {
            // The sent notification for the close poll leads to the apply in HandleMessageSent, or
            // to the next device when _changedId is empty.
            _writeSettingsState = SettingsState.ClosingSession;
            _commandState = CommandState.SendingCommand;
            _timeoutTimer.Start(ResponseTimeout);
            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateConfigurationSessionPoll(_commandDevice.Address, ConfigurationSessionOperation.Close));
        }

        /// <summary>
        /// Check if the put function response was OK.
        /// </summary>
        /// <param name="message">Incoming message.</param>
        /// <returns>True if the response was Correct.</returns>
        private bool CanProcessPutFunctionResponse(byte[] message)
        {
            if (SenseNETProtocol.IsValidMsg(message) &&
                SenseNETProtocol.IsExpectedMsg(Command.AckPutOperation, _commandDevice.Address, message))
            {
                ProgrammableParameters progParam;
                // Starts as ErrorPUT; the decoder may replace it, but only the returned bool is
                // used here.
                PutErrorCode putError = PutErrorCode.ErrorPUT;
                bool putResult = SenseNETMessageDecoding.DecodePutOperationResultResponse(message, out progParam, ref putError);
                // The acknowledged parameter must be the id that was just written, or the put
                // counts as failed. Example: writing id 12 and getting an ack for 13 returns
                // false. Decode exceptions are not caught here and reach the caller.
                if (((int)progParam).Equals(_changedId[_indexId]))
                    return putResult;
                else
                    return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Check if the query v3 response was OK.
        /// </summary>
        /// <param name="message">Incoming message.</param>
        /// <returns>True if the response was Correct.</returns>
        private bool CanProcessQueryV3Response(byte[] message)
        {
            if (SenseNETProtocol.IsValidMsg(message) &&
                SenseNETProtocol.IsExpectedMsg(Command.AckQueryV3, _commandDevice.Address, message))
            {
                Device newDevice = null;
                // A device is built from the query reply only to take its device info, which
                // replaces the info of the repository entry at this address.
                newDevice = SenseNETProtocolToModelConverter.CreateNewMSDevice(SenseNETMessageDecoding.DecodeQueryV3Response(message), _commandDevice.Address);
                _repository.GetDevice(_commandDevice.Address).Settings.DevInfo = newDevice.Settings.DevInfo;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Method for read the board settings on a file.
        /// </summary>
        /// <param name="filePath">File path.</param>
        private void ReadSettingsFromAFile(string filePath)
        {
            // An exception from deserializing reaches the constructor before any counter or list
            // here is set.
            SerializableDeviceSettings deviceSettingsFromFile = new DeviceSettingsSerializer().Deserialize(filePath);
            _settingsList = new List<RemoteModel.Model.DeviceSettings>();
            // Counts start at zero. Each pass below adds and counts the entries of one group, so
            // the lists come out grouped in the order StartWriteManager processes them.
            _asSettings = 0;
            _msDetectorSettings = 0;
            _msDisplaySettings = 0;
            _msCMDSettings = 0;

            // We insert the first settings in a file of Telrovex modules in the list.
            for (int j = 0; j < deviceSettingsFromFile.Settings.Count; ++j) 
            {
                if (deviceSettingsFromFile.Settings[j] is RemoteModel.Model.TelrovexCommandModuleSettings || deviceSettingsFromFile.Settings[j] is RemoteModel.Model.TelrovexDetectorSettings)
                {
                    // In every pass, entries whose address has no device in the repository are
                    // left out.
                    if (_repository.GetDevice(deviceSettingsFromFile.DevicesAddress[j]) != null)
                    {
                        _settingsList.Add(deviceSettingsFromFile.Settings[j]);
                        _devicesAddressList.Add(deviceSettingsFromFile.DevicesAddress[j]);
                        _asSettings++;
                    }
                }
            }

            // We will insert the first settings in a file of Multisense Detector Modules in the list.
            for (int j = 0; j < deviceSettingsFromFile.Settings.Count; ++j)
            {
                if (deviceSettingsFromFile.Settings[j] is RemoteModel.Model.MultisenseDetectorSettings &&
                    _repository.GetDevice(deviceSettingsFromFile.DevicesAddress[j]) != null)
                {
                    _settingsList.Add(deviceSettingsFromFile.Settings[j]);
                    _devicesAddressList.Add(deviceSettingsFromFile.DevicesAddress[j]);
                    _msDetectorSettings++;
                }
            }

            // We will insert the first settings in a file of Multisense Display Modules in the list.
            for (int j = 0; j < deviceSettingsFromFile.Settings.Count; ++j)
            {
                // Display settings typed as a Multisense command module are left to the command
                // module pass.
                if (deviceSettingsFromFile.Settings[j] is RemoteModel.Model.MultisenseDisplaySettings &&
                    (deviceSettingsFromFile.Settings[j].DevInfo.DeviceType.Equals(DeviceType.MultisenseCommandModule) == false) &&
                    _repository.GetDevice(deviceSettingsFromFile.DevicesAddress[j]) != null)
                {
                    _settingsList.Add(deviceSettingsFromFile.Settings[j]);
                    _devicesAddressList.Add(deviceSettingsFromFile.DevicesAddress[j]);
                    _msDisplaySettings++;
                }
            }

            // We will insert the first settings in a file of Multisense CMD Module in the list.
            for (int j = 0; j < deviceSettingsFromFile.Settings.Count; ++j)
            {
                // Only the first entry typed as a Multisense command module with a known device is
                // taken, so _msCMDSettings ends this pass at 0 or 1.
                if (deviceSettingsFromFile.Settings[j].DevInfo.DeviceType.Equals(DeviceType.MultisenseCommandModule) && 
                    _repository.GetDevice(deviceSettingsFromFile.DevicesAddress[j]) != null)
                {
                    _settingsList.Add(deviceSettingsFromFile.Settings[j]);
                    _devicesAddressList.Add(deviceSettingsFromFile.DevicesAddress[j]);
                    _msCMDSettings++;
                    break;
                }
            }

            // The display file already has the CMD events, so we need to eliminate the CMD file to prevent an attempt to
            // reconfigure the CMD wrongly.
            if (_msDisplaySettings > 0 || _msCMDSettings > 0)
            {
                // With no command module entry but at least one display, the last display entry
                // moves to the command module count. Example: 3 displays and no command module
                // give 2 displays and 1 command module, so the third display, last in the list, is
                // restored by the command module handlers.
                if (!_msCMDSettings.Equals(1))
                {
                    _msDisplaySettings--;
                    _msCMDSettings++;
                }
            }
        }

        #endregion

        #region Private enums
        /// <summary>
        /// Selects which group count a shared Multisense handler decrements, and which recovery
        /// HandleTimeoutExpired routes to.
        /// </summary>
        private enum ModuLaserType
        {
            Detector = 0,
            Display,
            CMD
        }
        #endregion
    }
}
