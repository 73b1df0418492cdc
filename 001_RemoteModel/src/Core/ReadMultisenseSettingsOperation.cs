using System;
using SenseNET;
using PCInterfaceProtocol;
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Helpers;
using RemoteModel.Exceptions;
using RemoteModel.Model;
using Command = SenseNET.Command;
using DeviceInfoMultisense = RemoteModel.Model.DeviceInfoMultisense;

namespace RemoteModel.Core
{
    /// <summary>
    /// Class that implements the read multisense settings operation.
    /// </summary>
    public class ReadMultisenseSettingsOperation : BaseOperation
    {
        #region Attributes

        /// <summary>
        /// Programmable paramaters. 0 for all.
        /// </summary>
        const int AllParameters = 0;

        /// <summary>
        /// Settings substates.
        /// </summary>
        SettingsState _settingsState;

        #endregion

        #region MultisenseOperation Interface

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="repository">Repository to obtain the device.</param>
        /// <param name="comManager">The CommanManager to do the sends.</param>
        /// <param name="timeoutTimer">The timer for unexpected situations.</param>
        /// <param name="device">Device to be updated.</param>
        public ReadMultisenseSettingsOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, Device device)
        {
            // Set data.
            Operation = MainState.ReadingSettings;

            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _repository = repository;
            _commandState = CommandState.SendingCommand;
            // The state starts at ReadingSettings. The date/time step is reached only for a
            // MultisenseDisplay.
            _settingsState = SettingsState.ReadingSettings;

            _commandDevice = device;

        }

        /// <summary>
        /// Start the operation.
        /// It sends a request to the device.
        /// </summary>
        public override void Start()
        {
            // Wait 15 seconds for the response.
            _timeoutTimer.Start(ResponseTimeout);
            // All programmable parameters are read in one request, and the response is decoded
            // with AllParameters (0).
            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateMultisenseProgrammableFunctionPoll(_commandDevice.Address, ProgrammableParameters.ReadAllProgrammableParameters ));
        }

        #endregion

        #region Operation Interface

        /// <summary>
        /// Handle the MessageSend command.
        /// It change the CommandState depending on the operation state a put the corresponding timer watch.
        /// </summary>
        /// <param name="message">The message SenseNET that was sent.</param>
        public override void HandleMessageSent(byte[] message)
        {
            // Only a send made in SendingCommand restarts the 15 s response wait. Any other send
            // is logged and the timer is left as it is.
            if (_commandState == CommandState.SendingCommand)
            {
                _commandState = CommandState.WaitingForResponse;
                _timeoutTimer.Stop();
                _timeoutTimer.Start(Timeouts.ReadConfigurationResponse);
            }
            else
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleMessageSent", "Unexpected message sent in ReadMultisenseSettings operation.");
            }
        }

        /// <summary>
        /// Handle timeout in a state if waiting for response
        /// </summary>
        public override void HandleTimeoutExpired()
        {
            switch (_commandState)
            {
                case CommandState.SendingCommand:
                case CommandState.WaitingForResponse:
                    _commandState = CommandState.Idle;
                    OnOperationFinished(this.Operation, new TimeoutRemoteModelException());
                    break;

                default:
                    DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleTimeoutExpired", "Unexpected timeout in Multisense reading settings operation.");
                    break;
            }
        }


        /// <summary>
        /// Handle the event InputDataArrives from the CommunicationManager.
        /// It parses and validates the information.
        /// </summary>
        /// <param name="message">The data arrived.</param>
        public override void HandleMessageReceived(byte[] message, PCInterfaceProtocol.NACKErrorCode? nack)
        {
            try
            {
                if (nack != null)
                {
                    // Any NACK ends the operation. SessionNotOpen becomes a connecting error, a
                    // SenseNET timeout becomes TimeoutRemoteModelException, and every other code
                    // becomes ResponseProcessingRemoteModelException.
                    _commandState = CommandState.Idle;
                    switch (nack)
                    {
                        case NACKErrorCode.SessionNotOpen:
                            OnOperationFinished(this.Operation, new ConnectingRemoteModelException(ConnectingRemoteModelException.ErrorType.SessionException, "The communication between the PC and the device can not be established."));
                            break;
                        case NACKErrorCode.SenseNETTimeout:
                            OnOperationFinished(this.Operation, new TimeoutRemoteModelException());
                            break;
                        default:
                            OnOperationFinished(this.Operation, new ResponseProcessingRemoteModelException());
                            break;
                    }
                }
                else
                {
                    switch (_settingsState)
                    {
                        case SettingsState.ReadingSettings:
                            if (!(CanProcessGetProgrammableFunctionResponse(message)))
                            {
                                _commandState = CommandState.Idle;
                                OnOperationFinished(this.Operation, new ResponseProcessingRemoteModelException());
                            }
                            else
                            {
                                // If the device is a Display send message to get date/time
                                if (_commandDevice is MultisenseDisplay)
                                {
                                    // The date/time read follows the settings read because the
                                    // settings step replaces the whole Settings object. Reading
                                    // the time afterwards keeps its DevTime.
                                    _timeoutTimer.Start(ResponseTimeout);
                                    _commandState = CommandState.SendingCommand;
                                    _settingsState = SettingsState.ReadingTime;
                                    _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateGetMultisenseDateTimePoll(this._commandDevice.Address));
                                }
                                else
                                {
                                    _commandState = CommandState.Idle;
                                    OnOperationFinished(this.Operation, null);
                                }
                            }
                            break;

                        case SettingsState.ReadingTime:

                            if (!(CanProcessDateTimeResponse(message)))
                            {
                                _commandState = CommandState.Idle;
                                OnOperationFinished(this.Operation, new ResponseProcessingRemoteModelException());
                            }
                            else
                            {
                                _commandState = CommandState.Idle;
                                OnOperationFinished(this.Operation, null);
                            }

                            break;
                    }
                }
            }
            catch (SenseNETProtocolException Ex)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, this.ToString(), "HandleMessageReceived", "SenseNETProtocolException catched in Multisense settings response processing. Exception: " + Ex.Message);
                _commandState = CommandState.Idle;
                OnOperationFinished(this.Operation, new ResponseProcessingRemoteModelException());
            }
        }

        /// <summary>
        /// This method valids the message and converts the response in a GetProgrammableFunctionResponse
        /// </summary>
        /// <param name="message">The response received</param>
        /// <returns>If the response is a valid operation or not</returns>
        private bool CanProcessGetProgrammableFunctionResponse(byte[] message)
        {
            // Valid message.
            if (SenseNETProtocol.IsValidMsg(message) &&
                SenseNETProtocol.IsExpectedMsg(Command.GetProgrammableFunction, _commandDevice.Address, message))
            {
                // Convert the device to the Model type.
                RemoteModel.Model.DeviceSettings deviceSettings = SenseNETProtocolToModelConverter.ConvertMultisenseSettings(SenseNETMessageDecoding.DecodeMultisenseGetProgrammableFunctionsResponse(message, AllParameters, _commandDevice.Settings.DevInfo.DeviceType), _commandDevice.Settings.DevInfo.DeviceType);
                // The response was decoded with the device type already held in
                // _commandDevice.Settings, so Settings.DevInfo must be set before this operation
                // runs.
                deviceSettings.DevInfo.DeviceAddress = this._commandDevice.Address;
                // Store the Network Revision number that is not obtained in the read settings procedure
                if (_commandDevice is MultisenseDisplay)
                {
                    ((DeviceInfoMultisense)deviceSettings.DevInfo).NetworkRevisionNumber = ((DeviceInfoMultisense)_commandDevice.Settings.DevInfo).NetworkRevisionNumber;
                }
                // The BMS flag comes from the device type already stored, not from the response.
                if (_commandDevice.Settings.DevInfo.DeviceType == DeviceType.SMARTsense_BMS_MultiSensor)
                {
                    // Set as BMS the device
                    ((DeviceInfoMultisense)deviceSettings.DevInfo).BMS = true;
                }

                // The new settings replace the whole Settings object of the repository device at
                // this address, dropping any DevTime held before. Without a repository device the
                // response still counts as processed and nothing is stored.
                if (_repository.GetDevice(this._commandDevice.Address) != null)
                {
                    _repository.GetDevice(this._commandDevice.Address).Settings = deviceSettings;
                    return true;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This method valids the message and converts the response in a GetDateTimeResponse
        /// </summary>
        /// <param name="message">The response received</param>
        /// <returns>If the response is a valid operation or not</returns>
        private bool CanProcessDateTimeResponse(byte[] message)
        {
            // Valid message.
            if (SenseNETProtocol.IsValidMsg(message) &&
                SenseNETProtocol.IsExpectedMsg(Command.GetDateTime, _commandDevice.Address, message))
            {
                // Convert to the related model object.
                RemoteModel.Model.DeviceTime deviceTime = SenseNETProtocolToModelConverter.ConvertDeviceTime(SenseNETMessageDecoding.DecodeGetDateTimeResponse(message));

                if (_repository.GetDevice(this._commandDevice.Address) != null)
                {
                    // Only DevTime changes here, so the rest of the settings from the first step
                    // stay.
                    _repository.GetDevice(this._commandDevice.Address).Settings.DevTime = deviceTime;
                    return true;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
