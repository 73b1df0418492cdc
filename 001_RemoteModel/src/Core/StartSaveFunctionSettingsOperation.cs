/*
 * Reads the settings of every device in the repository, one device at a time, and saves them all
 * to a file. The constructor takes a snapshot of the repository addresses and picks the first
 * device. Multisense displays and detectors are polled for all programmable parameters; other
 * devices get a Telrovex get-function poll over the full function range. Each reply, or each
 * timeout for a silent device, moves _currentIndexAddress on to the next device. After the last
 * one, WriteSettingsIntoAFile serializes all devices and their settings to _filePath and the
 * operation finishes, with any error passed to OnOperationFinished.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Exceptions;
using RemoteModel.Helpers;
using RemoteModel.Model;
using SenseNET;
using DeviceSettings = RemoteModel.Model.DeviceSettings;

namespace RemoteModel.Core
{
    public class StartSaveFunctionSettingsOperation : BaseOperation
    {
        #region Attributes

        private const int AllParameters = 0;
        /// <summary>
        /// A list of adresses of all devices in the repository.
        /// </summary>
        private List<byte> _repositoryAddressList;
        /// <summary>
        /// The current index in the repository address list.
        /// </summary>
        private byte _currentIndexAddress;
        /// <summary>
        /// The path of the file where the settings are saved.
        /// </summary>
        private string _filePath;

        #endregion

        #region Constructors

        /// <summary>
        /// Nothing is sent here. The address snapshot follows DeviceCollection order, and devices
        /// added to the repository later are not polled, although WriteSettingsIntoAFile writes
        /// every device present at the end.
        /// </summary>
        public StartSaveFunctionSettingsOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, string filePath)
        {
            this.Operation = MainState.SavingFunctionSettings;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _repository = repository;
            _repositoryAddressList = new List<byte>();
            _filePath = filePath;            
            _commandState = CommandState.SendingCommand;

            //Index initialization
            _currentIndexAddress = 0;

            // Generation of address list
            CalculateReceptionProgressPercentage(_currentIndexAddress, _repositoryAddressList.Count);
            foreach (Device device in _repository.DeviceCollection)
            {
                _repositoryAddressList.Add(device.Address);
            }
            // The first device is taken here, and the index then points at the next one. An empty
            // repository leaves no device to take.
            if (_repositoryAddressList.Count > 0)
                _commandDevice = _repository.GetDevice(_repositoryAddressList[_currentIndexAddress++]);
        }
        #endregion

        #region Overrides

        // Original thread
        public override void Start()
        {
            // With no device to poll, the file is written at once, as after the last device.
            if (_commandDevice == null)
            {
                // With an empty repository, the state is SendingCommand and the index is 0 with a
                // count of 0. The timeout handler's check 0 >= 0 then takes the write path, so a
                // file with no devices is written and the operation finishes.
                HandleTimeoutExpired();
                return;
            }

            _timeoutTimer.Start(ResponseTimeout);

            // Call depending on device type (Telrovex or Multisense)
            if (_commandDevice is MultisenseDetector || _commandDevice is MultisenseDisplay)
            {
                // The same type test chooses the poll here and in both handlers. Only
                // MultisenseDetector and MultisenseDisplay get the programmable-function poll, and
                // every other device type is treated as Telrovex.
                _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateMultisenseProgrammableFunctionPoll(_commandDevice.Address, ProgrammableParameters.ALL_PARAMETERS));
            }
            else
            {
                _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateTelrovexGetFunctionPoll(_commandDevice.Address, FuncID.FIRST_VALID_FUNCTION, FuncID.LAST_VALID_FUNCTION));
            }
        }

        /// <summary>
        /// Each sent poll moves the state to WaitingForResponse and restarts the timeout, so the
        /// wait is measured from the moment the poll left the interface.
        /// </summary>
        public override void HandleMessageSent(byte[] message)
        {
            // Message has been sent
            if (_commandState == CommandState.SendingCommand)
            {
                _commandState = CommandState.WaitingForResponse;

                _timeoutTimer.Stop(); // Stop previous timeout-expiration                
                _timeoutTimer.Start(ResponseTimeout);
            }
            else
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleMessageSent", "Unexpected message sent.");

        }

        /// <summary>
        /// A silent device is skipped and keeps its previous settings, and the next address is
        /// polled exactly as after a reply. Once the operation is Idle, a stray expiry only logs,
        /// so the file is never written a second time.
        /// </summary>
        public override void HandleTimeoutExpired()
        {
            // Response expected timeout expired
            switch (_commandState)
            {
                case CommandState.SendingCommand:
                case CommandState.WaitingForResponse:
                    CalculateReceptionProgressPercentage(_currentIndexAddress, _repositoryAddressList.Count);
                    // The repository had been covered
                    if (_currentIndexAddress >= _repositoryAddressList.Count)
                    {
                        // An exception from serialization becomes the operation's error instead of
                        // escaping from the timer callback.
                        try
                        {
                            // Idle is set before writing, so any timeout or reply arriving during
                            // or after the write cannot start another pass.
                            _commandState = CommandState.Idle;
                            WriteSettingsIntoAFile();
                            OnOperationFinished(this.Operation);
                        }
                        catch (Exception ex)
                        {
                            OnOperationFinished(this.Operation, ex);
                        }
                    }
                    // More devices left in the repository
                    else
                    {
                        // A new device is polled
                        _commandDevice = _repository.GetDevice(_repositoryAddressList[_currentIndexAddress++]);

                        // The state goes back to SendingCommand so that the sent report for the
                        // new poll is accepted by HandleMessageSent.
                        _commandState = CommandState.SendingCommand;
                        _timeoutTimer.Start(ResponseTimeout);

                        // Call depending on device type (Telrovex or Multisense)
                        if (_commandDevice is MultisenseDetector || _commandDevice is MultisenseDisplay)
                        {
                            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateMultisenseProgrammableFunctionPoll(_commandDevice.Address, ProgrammableParameters.ALL_PARAMETERS));
                        }
                        else
                        {
                            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateTelrovexGetFunctionPoll(_commandDevice.Address, FuncID.FIRST_VALID_FUNCTION, FuncID.LAST_VALID_FUNCTION));
                        }
                    }
                    break;
                default:
                    DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleTimeoutExpired", "Unexpected timeout in Multisense reading settings operation.");
                    break;
            }            
        }

        //Receiving thread
        public override void HandleMessageReceived(byte[] message, PCInterfaceProtocol.NACKErrorCode? nack)
        {
            // Only SenseNETProtocolException from decoding is caught here, and it ends the whole
            // operation with a ResponseProcessingRemoteModelException.
            try
            {
                CalculateReceptionProgressPercentage(_currentIndexAddress, _repositoryAddressList.Count);
                // Response processing
                // Call depending on device type (Telrovex or Multisense)
                if (_commandDevice is MultisenseDetector || _commandDevice is MultisenseDisplay)
                {
                    // An unrecognised Multisense reply ends the whole operation with an error,
                    // while a Telrovex reply is allowed to fail without stopping.
                    if (!CanProcessGetProgrammableFunctionResponse(message))
                    {
                        _commandState = CommandState.Idle;
                        OnOperationFinished(this.Operation, new ResponseProcessingRemoteModelException());
                        return;
                    }
                }
                else
                {
                    // The result is not checked: an unrecognized Telrovex reply leaves that
                    // device's settings as they were, and polling continues.
                    CanProcessGetFunctionResponse(message);
                }

                // The repository had been covered
                if (_currentIndexAddress >= _repositoryAddressList.Count)
                {
                    // The index has already moved past the device whose reply was just handled, so
                    // equality with the count means that reply came from the last device.
                    try
                    {
                        _commandState = CommandState.Idle;
                        WriteSettingsIntoAFile();
                        OnOperationFinished(this.Operation);
                    }
                    catch (Exception ex)
                    {
                        OnOperationFinished(this.Operation, ex);
                    }
                }
                // More devices left in the repository
                else
                {
                    // A new device is polled
                    _commandDevice = _repository.GetDevice(_repositoryAddressList[_currentIndexAddress++]);

                    _commandState = CommandState.SendingCommand;
                    _timeoutTimer.Start(ResponseTimeout);

                    // Call depending on device type (Telrovex or Multisense)
                    if (_commandDevice is MultisenseDetector || _commandDevice is MultisenseDisplay)
                    {
                        _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateMultisenseProgrammableFunctionPoll(_commandDevice.Address, ProgrammableParameters.ALL_PARAMETERS));
                    }
                    else
                    {
                        _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateTelrovexGetFunctionPoll(_commandDevice.Address, FuncID.FIRST_VALID_FUNCTION, FuncID.LAST_VALID_FUNCTION));
                    }
                }
            }
            catch (SenseNETProtocolException ex)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, this.ToString(), "HandleMessageReceived", "SenseNETProtocolException catched in settings response processing. Exception: " + ex.Message);
                _commandState = CommandState.Idle;
                OnOperationFinished(this.Operation, new ResponseProcessingRemoteModelException());
            }
        }
        #endregion

        #region Private methods

        private bool CanProcessGetProgrammableFunctionResponse(byte[] message)
        {
            // The reply must be a programmable-function response from the polled device's address.
            // The decoder and converter both use the device type already stored in its settings.
            if (SenseNETProtocol.IsValidMsg(message) && SenseNETProtocol.IsExpectedMsg(Command.MULTISENSE_PROGRAMMABLE_FUNCTION_GET, _commandDevice.Address, message))
            {
                DeviceSettings newSettings = SenseNETProtocolToModelConverter.ConvertMultisenseSettings(SenseNETMessageDecoding.DecodeMultisenseGetProgrammableFunctionsResponse(message, ProgrammableParameters.ALL_PARAMETERS, _commandDevice.Settings.DevInfo.DeviceType), _commandDevice.Settings.DevInfo.DeviceType);
                
                //Refresh the device
                if (_repository.GetDevice(_commandDevice.Address) != null)
                    _repository.GetDevice(_commandDevice.Address).Settings = newSettings;
                // The repository device's Settings are replaced as a whole, not merged, and only
                // if the address is still in the repository.
                return true;
            }
            return false;
        }

        private bool CanProcessGetFunctionResponse(byte[] message)
        {
            if (SenseNETProtocol.IsValidMsg(message))
            {
                // For a device at address 0, any valid GetFunction reply is accepted whatever its
                // sender. For any other address, IsExpectedMsg must match the command and the
                // address.
                if ((_commandDevice.Address == 0 && SenseNETDecodingTools.DecodeMessageType(message) == Command.GetFunction) ||
                     SenseNETProtocol.IsExpectedMsg(Command.GetFunction, _commandDevice.Address, message))
                {
                    // Whether the device is a Detector is passed to the Telrovex decoder, and the
                    // result is converted using the device's stored type.
                    DeviceSettings newSettings = SenseNETProtocolToModelConverter.ConvertTelrovexSettings(SenseNETMessageDecoding.DecodeTelrovexGetFunctionResponse(message, _commandDevice is Detector), _commandDevice.Settings.DevInfo.DeviceType);
                    // Update device
                    if (_repository.GetDevice(_commandDevice.Address) != null)
                        _repository.GetDevice(_commandDevice.Address).Settings = newSettings;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks the repository as it stands now, not the address snapshot, and builds two parallel
        /// lists, so entry i of the settings belongs to entry i of the devices. Serializer
        /// exceptions are not caught here; both callers catch them and report them as the
        /// operation's error.
        /// </summary>
        private void WriteSettingsIntoAFile()
        {
            List<DeviceSettings> settingsList = new List<DeviceSettings>();
            List<Device> deviceList = new List<Device>();

            //Devices and settings are prepared for serialization
            foreach (Device device in _repository.DeviceCollection)
            {
                settingsList.Add(device.Settings);
                deviceList.Add(device);
            }

            SerializableDeviceSettings settings = new SerializableDeviceSettings(settingsList, deviceList);
            //The list is serialized and saved in a file
            DeviceSettingsSerializer serializer = new DeviceSettingsSerializer();
            serializer.Serialize(_filePath, settings);
        }

        #endregion
    }
}
