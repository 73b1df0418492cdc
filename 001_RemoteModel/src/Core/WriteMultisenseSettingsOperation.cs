/*
 * Writes changed Multisense settings to a device through a configuration session: open it, write
 * each changed function ID in turn, close it, optionally set the date-time, then apply. The
 * communication layer drives the steps by calling HandleMessageSent, HandleMessageReceived and
 * HandleTimeoutExpired. _settingsState says which step is in progress, and _commandState says
 * whether that step's message is still being sent or a reply is awaited. Opening the session and
 * each put wait for a reply, while the close, the time write and the apply count as done once
 * sent. IDs whose put fails or times out are collected and reported at the end, and a successfully
 * written TCP/IP function ends the operation with the new address and port.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using PCInterfaceProtocol;
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Exceptions;
using RemoteModel.Helpers;
using RemoteModel.Model;
using SenseNET;
using DebugTrace = RemoteModel.Helpers.DebugTrace;
using DeviceSettings = RemoteModel.Model.DeviceSettings;
using Command = SenseNET.Command;
using MultisenseDisplaySettings = RemoteModel.Model.MultisenseDisplaySettings;

namespace RemoteModel.Core
{
    /// <summary>
    /// Relies on the base class for _comManager, _timeoutTimer, _repository, _commandDevice,
    /// _commandState, Operation, ResponseTimeout and the OnOperationFinished overloads, none of
    /// which are declared here.
    /// </summary>
    public class WriteMultisenseSettingsOperation : BaseOperation
    {
        /// <summary>
        /// Model-level settings; both are converted to SenseNET form only after the open-session
        /// reply succeeds.
        /// </summary>
        private DeviceSettings _newSettings;
        private DeviceSettings _oldSettings;

        /// <summary>
        /// SenseNET form of the settings, set in the open-session step; every put is encoded from
        /// _newSenseNETSettings and the close step compares the two DevTime values.
        /// </summary>
        private SenseNET.DeviceSettings _newSenseNETSettings;
        private SenseNET.DeviceSettings _oldSenseNETSettings;

        /// <summary>
        /// Function IDs that differ between the old and new settings, in the order they are
        /// written; filled during the open-session step and read by _indexId during the write loop.
        /// </summary>
        private List<int> _changedId;
        /// <summary>
        /// Position in _changedId of the put currently in progress; after the last reply or timeout
        /// it equals _changedId.Count and the session is closed.
        /// </summary>
        private int _indexId;
        /// <summary>
        /// IDs whose put was rejected, answered for a different ID, or timed out; when non-empty it
        /// is passed to OnOperationFinished with the result.
        /// </summary>
        private List<int> _reconnectingPutErrorIdList;

        /// <summary>
        /// Step of the session in progress; Idle once the operation has finished, after which late
        /// sends and timeouts are only logged.
        /// </summary>
        private SettingsState _settingsState;
        // Keep track of the latest exception so that it can be reported when the operation finishes
        private Exception LastError { get; set; }

        /// <summary>
        /// Only stores its inputs and sets the first step; nothing is sent until Start. The
        /// device's address is used for every poll, and its DevInfo.DeviceType is used to encode
        /// each put.
        /// </summary>
        public WriteMultisenseSettingsOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, Device device, DeviceSettings newSettings, DeviceSettings oldSettings)
        {
            Operation = MainState.WritingSettings;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _repository = repository;
            _newSettings = newSettings;
            _oldSettings = oldSettings;
            _commandDevice = device;
            _commandState = CommandState.SendingCommand;
            _settingsState = SettingsState.EstablishingSession;
            _reconnectingPutErrorIdList = new List<int>();
            _changedId = new List<int>();
            LastError = null;
        }

        public override void Start()
        {
            // The timer covers the open-session poll until it is reported sent; if it expires
            // first, the operation ends with an open-session error.
            _timeoutTimer.Start(ResponseTimeout);
            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateConfigurationSessionPoll(_commandDevice.Address, ConfigurationSessionOperation.Open));
        }

        /// <summary>
        /// Called after a message has gone out, and only acts while _commandState is
        /// SendingCommand. For the open and put steps it switches to waiting for the reply; for the
        /// close, time and apply steps the step counts as done on sending, and the next one starts
        /// here.
        /// </summary>
        public override void HandleMessageSent(byte[] message)
        {
            if (_commandState == CommandState.SendingCommand)
            {
                switch (_settingsState)
                {
                    case SettingsState.EstablishingSession:
                    case SettingsState.WritingSettings:
                        // Restarting the timer makes the full ResponseTimeout count from the
                        // moment of sending rather than from when the poll was queued.
                        _commandState = CommandState.WaitingForResponse;
                        _timeoutTimer.Stop();
                        _timeoutTimer.Start(ResponseTimeout);
                        break;
                    case SettingsState.ReadingSettings:
                    case SettingsState.ReadingTime:
                        break;
                    case SettingsState.ApplyingChanges:
                        _timeoutTimer.Stop();
                        // Blocks the calling thread for Timeouts.ApplyingChanges before the
                        // operation finishes or queries the device.
                        System.Threading.Thread.Sleep(Timeouts.ApplyingChanges);

                        // A changed TCP/IP function takes precedence over every other ID: the loop
                        // returns on the first match, so the FR1 check below is never reached in
                        // that case.
                        foreach (int id in _changedId)
                        {
                            if (id == SenseNETProtocol.ConfigMSDevTCPIPFuncID)
                            {
                                bool setIPatACW = true;

                                // setIPatACW is false only when the TCP/IP put itself failed; then
                                // no new address or port is passed to the caller.
                                if (_reconnectingPutErrorIdList.Contains(SenseNETProtocol.ConfigMSDevTCPIPFuncID))
                                {
                                    setIPatACW = false;
                                }

                                if (setIPatACW)
                                {
                                    _settingsState = SettingsState.Idle;
                                    _commandState = CommandState.Idle;
                                    IPAddress newIpAddress = ((MultisenseDisplaySettings)_newSettings).DevTCPIP.IpAddress;
                                    int newPortNumber = ((MultisenseDisplaySettings)_newSettings).DevTCPIP.TCPPort;
                                    // The new address and port go to the caller together with the
                                    // failed IDs, if any; otherwise null is cast to List<int> to
                                    // pick the same overload.
                                    if (_reconnectingPutErrorIdList.Count > 0)
                                    {
                                        base.OnOperationFinished(MainState.WritingSettings, _reconnectingPutErrorIdList, newIpAddress, newPortNumber);
                                    }
                                    else
                                    {
                                        base.OnOperationFinished(MainState.WritingSettings, (List<int>)null, newIpAddress, newPortNumber);
                                    }
                                }
                                else
                                {
                                    // Writing the IP address failed
                                    _commandState = CommandState.Idle;
                                    _settingsState = SettingsState.Idle;
                                    if (_reconnectingPutErrorIdList.Count == 0)
                                    {
                                        OnOperationFinished(Operation, LastError);
                                    }
                                    else
                                    {
                                        OnOperationFinished(Operation, _reconnectingPutErrorIdList, LastError);
                                    }
                                }
                                return;
                            }
                        }

                        // Check if a Querry V3 is needed after the changed was applied, that change are:
                        //  - FR1 High
                        //  - FR1 Low
                        bool queryV3NeededAfterConfigSess = false;
                        foreach (int id in _changedId)
                        {
                            if (id == SenseNETProtocol.ConfigFR1FuncID)
                            {
                                queryV3NeededAfterConfigSess = true;
                                break;
                            }
                        }
                        // Only an FR1 change needs the device info re-read. The QueryV3 sent here
                        // comes back into this method with _settingsState Querying, which matches
                        // no case, so the reply or a timeout finishes the operation.
                        if (queryV3NeededAfterConfigSess)
                        {
                            _commandState = CommandState.SendingCommand;
                            _settingsState = SettingsState.Querying;
                            _timeoutTimer.Start(ResponseTimeout);
                            // A fixed 200 ms blocking pause before the query poll is sent.
                            Thread.Sleep(200);
                            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateQueryV3Poll(_commandDevice.Address));
                        }
                        else
                        {   _commandState = CommandState.Idle;
                            _settingsState = SettingsState.Idle;
                            if (_reconnectingPutErrorIdList.Count == 0)
                            {
                                OnOperationFinished(Operation, LastError);
                            }
                            else
                            {
                                OnOperationFinished(Operation, _reconnectingPutErrorIdList, LastError);
                            }
                        }
                        break;
                    case SettingsState.ClosingSession:
                        // The close poll has gone out; no reply to it is awaited, so its timer is
                        // stopped here.
                        _timeoutTimer.Stop();

                        // A date-time difference is written after the session is closed and before
                        // the apply; otherwise the apply follows directly.
                        if (SenseNETProtocol.AreDateTimeChanges(_newSenseNETSettings.DevTime, _oldSenseNETSettings.DevTime))
                        {
                            _commandState = CommandState.SendingCommand;
                            _settingsState = SettingsState.WritingTime;
                            _timeoutTimer.Start(ResponseTimeout);
                            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateSetDateTimePoll(_newSenseNETSettings.DevTime));
                        }
                        else
                        {
                            // Reached only when DevTime is unchanged; if no function ID changed
                            // either, nothing differed, and the operation ends without an apply.
                            if (_changedId.Count > 0 )
                            {
                                _commandState = CommandState.SendingCommand;
                                _timeoutTimer.Start(ResponseTimeout);
                                _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateConfigurationSessionPoll(_commandDevice.Address, ConfigurationSessionOperation.Apply));
                                _settingsState = SettingsState.ApplyingChanges;
                            }
                            else
                            {
                                _commandState = CommandState.Idle;
                                _settingsState = SettingsState.Idle;
                                OnOperationFinished(Operation, LastError);
                            }

                            
                        }
                        break;
                    case SettingsState.WritingTime:
                        _timeoutTimer.Stop();
                        // After the time is sent, an apply is still needed only if some function
                        // ID changed; a time-only change ends the operation here.
                        if (_changedId.Count > 0)
                        {
                            _commandState = CommandState.SendingCommand;
                            _timeoutTimer.Start(ResponseTimeout);
                            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateConfigurationSessionPoll(_commandDevice.Address, ConfigurationSessionOperation.Apply));
                            _settingsState = SettingsState.ApplyingChanges;
                        }
                        else
                        {
                            _commandState = CommandState.Idle;
                            _settingsState = SettingsState.Idle;
                            OnOperationFinished(Operation, LastError);
                        }
                        break;
                }
            }
            else
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageSent", "Unexpected message sent in write multisense settings operation.");
            }
        }

        /// <summary>
        /// Timeouts at the open, apply and close steps end the operation with a
        /// ConfigurationSessionRemoteModelException naming that step; a put timeout only marks that
        /// ID as failed and moves on.
        /// </summary>
        public override void HandleTimeoutExpired()
        {
            switch (_commandState)
            {
                case CommandState.SendingCommand:
                case CommandState.WaitingForResponse:
                    switch (_settingsState)
                    {
                        case SettingsState.EstablishingSession:
                            OnOperationFinished(Operation, new ConfigurationSessionRemoteModelException("Error openning cnfiguration session", ConfigurationSessionRemoteModelException.OperationType.Open));
                            break;
                        case SettingsState.WritingSettings:
                            // Example: _changedId = [5, 7, 9] and no reply arrives for 7 at index
                            // 1. Then 7 is added to the failed list, the index becomes 2 and the
                            // put for 9 is sent; after 9 the index reaches 3 and the session is
                            // closed.
                            _reconnectingPutErrorIdList.Add(_changedId[_indexId]);
                            _indexId++;
                            if (_indexId < _changedId.Count)
                            {
                                _commandState = CommandState.SendingCommand;
                                _timeoutTimer.Start(ResponseTimeout);
                                _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateMultisensePutFunctionPoll(_commandDevice.Address, (byte)_changedId[_indexId], _newSenseNETSettings, _commandDevice.Settings.DevInfo.DeviceType));
                            }
                            else
                            {
                                _timeoutTimer.Start(ResponseTimeout);
                                _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateConfigurationSessionPoll(_commandDevice.Address, ConfigurationSessionOperation.Close));
                                _settingsState = SettingsState.ClosingSession;
                                _commandState = CommandState.SendingCommand;
                            }
                            break;
                        case SettingsState.ApplyingChanges:
                            OnOperationFinished(Operation, new ConfigurationSessionRemoteModelException("Error applying changes in configuration session.", ConfigurationSessionRemoteModelException.OperationType.Apply));
                            break;
                        case SettingsState.ClosingSession:
                            OnOperationFinished(Operation, new ConfigurationSessionRemoteModelException("Error closing configuration session.", ConfigurationSessionRemoteModelException.OperationType.Close));
                            break;
                        // A timeout while setting the time goes on as if the time had been sent,
                        // so the changes are still applied. One while waiting for the QueryV3
                        // reply finishes the operation. Neither is an error; failed IDs are still
                        // reported.
                        case SettingsState.WritingTime:
                            HandleMessageSent(null);
                            break;
                        case SettingsState.Querying:
                            if (_reconnectingPutErrorIdList.Count == 0)
                            {
                                OnOperationFinished(Operation, LastError);
                            }
                            else
                            {
                                OnOperationFinished(Operation, _reconnectingPutErrorIdList, LastError);
                            }
                            break;
                    }
                    break;
                // A timeout while Idle, after the operation has ended, is only logged.
                default:
                    DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleTimeoutExpired", "Unexpected timeout in write multisense settings operation.");
                    break;
            }
        }

        /// <summary>
        /// A NACK at any step ends the operation at once with a
        /// ResponseProcessingRemoteModelException held in LastError; this is the only place in the
        /// class that assigns LastError, so the other finish calls pass null.
        /// </summary>
        public override void HandleMessageReceived(byte[] message, NACKErrorCode? nack)
        {
            try
            {
                if (nack.HasValue)
                {
                    _commandState = CommandState.Idle;
                    _settingsState = SettingsState.Idle;
                    LastError = new ResponseProcessingRemoteModelException();
                    if (_reconnectingPutErrorIdList.Count == 0)
                    {
                        OnOperationFinished(Operation, LastError);
                    }
                    else
                    {
                        OnOperationFinished(Operation,_reconnectingPutErrorIdList, LastError);
                    }
                }
                else
                {
                    // Only the open, put and query steps expect replies; a reply during any other
                    // step matches no case and is ignored.
                    switch (_settingsState)
                    {
                        case SettingsState.EstablishingSession:
                            if (!SenseNETMessageDecoding.DecodeConfigurationSessionResponse(message))
                            {
                                _commandState = CommandState.Idle;
                                _settingsState = SettingsState.Idle;
                                OnOperationFinished(Operation, new ConfigurationSessionRemoteModelException("Error opening configuration session.", ConfigurationSessionRemoteModelException.OperationType.Open));
                            }
                            else
                            {
                                // The write loop relies on AreSettingChanges having put the
                                // differing function IDs into _changedId when it returns true, and
                                // then walks that list from index 0.
                                _oldSenseNETSettings = ModelToSenseNETProtocolConverter.ConvertMultisenseSettings(_oldSettings);
                                _newSenseNETSettings = ModelToSenseNETProtocolConverter.ConvertMultisenseSettings(_newSettings);
                                if (SenseNETProtocol.AreSettingChanges(_newSenseNETSettings, _oldSenseNETSettings, _changedId))
                                {
                                    _indexId = 0;
                                    _commandState = CommandState.SendingCommand;
                                    _settingsState = SettingsState.WritingSettings;
                                    _timeoutTimer.Start(ResponseTimeout);
                                    _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateMultisensePutFunctionPoll(_commandDevice.Address, (byte)_changedId[_indexId], _newSenseNETSettings, _commandDevice.Settings.DevInfo.DeviceType));
                                }
                                else
                                {
                                    // No function differs: the session is closed straight away,
                                    // and the close-sent handler then writes the time if DevTime
                                    // differs or ends the operation.
                                    _timeoutTimer.Start(ResponseTimeout);
                                    _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateConfigurationSessionPoll(_commandDevice.Address, ConfigurationSessionOperation.Close));
                                    _settingsState = SettingsState.ClosingSession;
                                    _commandState = CommandState.SendingCommand;
                                }
                            }
                            break;

                        case SettingsState.WritingSettings:
                            // A rejected or mismatched reply does not stop the loop; as on a
                            // timeout, the ID is recorded as failed and the next put is sent.
                            if (!CanProcessPutFunctionResponse(message))
                            {
                                _reconnectingPutErrorIdList.Add(_changedId[_indexId]);
                            }
                            _indexId++;
                            if (_indexId < _changedId.Count)
                            {
                                _commandState = CommandState.SendingCommand;
                                _timeoutTimer.Start(ResponseTimeout);
                                _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateMultisensePutFunctionPoll(_commandDevice.Address, (byte)_changedId[_indexId], _newSenseNETSettings, _commandDevice.Settings.DevInfo.DeviceType));
                            }
                            else
                            {
                                _timeoutTimer.Start(ResponseTimeout);
                                _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateConfigurationSessionPoll(_commandDevice.Address, ConfigurationSessionOperation.Close));
                                _settingsState = SettingsState.ClosingSession;
                                _commandState = CommandState.SendingCommand;
                            }
                            break;

                        case SettingsState.Querying:
                            // Problems decoding the query reply are only logged; the operation
                            // still finishes without an error of its own, because the apply has
                            // already been sent.
                            try
                            {
                                if (!CanProcessQueryV3Response(message))
                                {
                                    DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageReceived", "Some error has ocurred during the query decodification. Device address: " + _commandDevice.Address);
                                }
                            }
                            catch (SenseNETProtocolException e)
                            {
                                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, ToString(), "HandleMessageReceived", "SenseNETProtocolException catched in Query response processing. Exception: " + e.Message);
                            }

                            _commandState = CommandState.Idle;
                            _settingsState = SettingsState.Idle;
                            if (_reconnectingPutErrorIdList.Count == 0)
                            {
                                OnOperationFinished(Operation, LastError);
                            }
                            else
                            {
                                OnOperationFinished(Operation,_reconnectingPutErrorIdList, LastError);
                            }
                            break;
                    }
                }
            }
            catch (SenseNETProtocolException e)
            {
                // A protocol exception anywhere else in reply handling ends the operation with a
                // ResponseProcessingRemoteModelException; the failed-ID list is not passed on this
                // path.
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, ToString(), "HandleMessageReceived", "SenseNETProtocolException catched in write multisense settings response processing. Exception: " + e.Message);
                _commandState = CommandState.Idle;
                _settingsState = SettingsState.Idle;
                OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
            }
        }

        /// <summary>
        /// Returns the decoder's result only when the message is valid, is a Put reply from this
        /// device, and names the ID currently being written. A reply that names any other ID counts
        /// as a failure of the current one.
        /// </summary>
        private bool CanProcessPutFunctionResponse(byte[] message)
        {
            if (SenseNETProtocol.IsValidMsg(message))
            {
                if (SenseNETProtocol.IsExpectedMsg(Command.Put, _commandDevice.Address, message))
                {
                    ProgrammableParameters id;
                    // error must be initialised because it is passed by ref; its decoded value is
                    // not read afterwards.
                    PutErrorCode error = PutErrorCode.NoAccessLevel;
                    bool result = SenseNETMessageDecoding.DecodePutOperationResultResponse(message, out id, ref error);
                    if ((int)id == _changedId[_indexId]){
                        return result;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// On a valid QueryV3 reply from this device, builds a temporary device from it and copies
        /// only its DevInfo onto the repository's device at the same address. Anything else returns
        /// false and leaves the repository untouched.
        /// </summary>
        private bool CanProcessQueryV3Response(byte[] message)
        {
            if (SenseNETProtocol.IsValidMsg(message))
            {
                if (SenseNETProtocol.IsExpectedMsg(Command.QueryV3, _commandDevice.Address, message))
                {
                    Device tmpDevice = null;
                    tmpDevice = SenseNETProtocolToModelConverter.CreateNewMSDevice(SenseNETMessageDecoding.DecodeQueryV3Response(message), _commandDevice.Address);
                    _repository.GetDevice(_commandDevice.Address).Settings.DevInfo = tmpDevice.Settings.DevInfo;
                    return true;
                }
            }
            return false;
        }
    }
}
