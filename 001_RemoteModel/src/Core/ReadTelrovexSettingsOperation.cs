/*
 * Reads a device's settings with a get-function poll for the flow-parameter functions and stores
 * the converted settings on the repository's device at that address. Start sends the poll,
 * HandleMessageSent swaps the initial ResponseTimeout for the configuration timeout, and
 * HandleMessageReceived either finishes or polls again. A reply that cannot be used triggers a new
 * poll until three have failed, after which the operation ends with a processing error. _blocking
 * and _commandState are reset at the end of every reply that does not return early.
 */
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Exceptions;
using RemoteModel.Helpers;
using RemoteModel.Model;
using SenseNET;
using System;

namespace RemoteModel.Core
{
    public class ReadTelrovexSettingsOperation : BaseOperation
    {
        #region Class members

        /// <summary>
        /// Drops replies that arrive while one is being handled, for any device type.
        /// </summary>
        private bool _blocking = false;
        /// <summary>
        /// Counts failed replies in this run and is reset by Start.
        /// </summary>
        private int _counter = 0;

        #endregion

        public ReadTelrovexSettingsOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, Device device)
        {
            Operation = MainState.ReadingSettings;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _repository = repository;
            _commandState = CommandState.SendingCommand;
            _commandDevice = device;
        }

        public override void Start()
        {
            _counter = 0;
            _commandState = CommandState.SendingCommand;
            _timeoutTimer.Start(ResponseTimeout);
            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateTelrovexGetFunctionPoll(_commandDevice.Address, FuncID.DetectorFlowParameters, FuncID.LastDetectorCialibrationTime));
        }

        public override void HandleMessageSent(byte[] message)
        {
            // Only the first send report after a poll re-arms the timer; later ones are logged.
            if (_commandState == CommandState.SendingCommand)
            {
                _commandState = CommandState.WaitingForResponse;
                _timeoutTimer.Stop();
                _timeoutTimer.Start(Timeouts.ReadConfigurationResponse);
                return;
            }
            DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageSent", "Unexpected message sent in read telrovex settings operation.");
        }

        public override void HandleTimeoutExpired()
        {
            if (_commandState == CommandState.SendingCommand || _commandState == CommandState.WaitingForResponse)
            {
                _commandState = CommandState.Idle;
                OnOperationFinished(Operation, new TimeoutRemoteModelException());
                return;
            }
            DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleTimeoutExpired", " Unexpected timeout in read telrovex settings operation.");
        }

        public override void HandleMessageReceived(byte[] message, PCInterfaceProtocol.NACKErrorCode? nack)
        {
            if (_blocking)
                return; //ignore stratos/stamp messages!!
            _blocking = true;

            try
            {
                // Example: failures one and two bring _counter to 1 and 2 and re-send the poll;
                // the third ends the operation with ResponseProcessingRemoteModelException. The
                // NACK argument is not examined here.
                if (!CanProcessGetFunctionResponse(message))
                {
                    _counter++;
                    if (_counter < 3)
                    {
                        // Resetting to SendingCommand lets HandleMessageSent act on the re-sent
                        // poll. Without it the send report would be logged as unexpected, and the
                        // timer would keep ResponseTimeout.
                        _commandState = CommandState.SendingCommand;
                        _blocking = false;
                        _timeoutTimer.Start(ResponseTimeout);
                        _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateTelrovexGetFunctionPoll(_commandDevice.Address, FuncID.DetectorFlowParameters, FuncID.LastDetectorCialibrationTime));
                        return;
                    }
                    OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
                }
                else
                {
                    OnOperationFinished(Operation, null);
                }
            }
            catch (SenseNETProtocolException ex)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, ToString(), "HandleMessageReceived", "SenseNETProtocolException catched in Telrovex settings response processing. Exception: " + ex.Message);
                OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
            }

            _commandState = CommandState.Idle;
            _blocking = false;
        }

        private bool CanProcessGetFunctionResponse(byte[] message)
        {
            if (SenseNETProtocol.IsValidMsg(message))
            {
                // Address 0 accepts any GetFunction reply; other addresses need a reply from the
                // polled address.
                if ((_commandDevice.Address == 0 && SenseNETDecodingTools.DecodeMessageType(message) == Command.GetFunction //for the factory test
                    ) || SenseNETProtocol.IsExpectedMsg(Command.GetFunction, _commandDevice.Address, message))
                { 
                    // The second argument tells the decoder whether the device is a Detector, and
                    // a null result counts as a failed reply.
                    SenseNET.DeviceSettings response = SenseNETMessageDecoding.DecodeTelrovexGetFunctionResponse(message, _commandDevice is Detector);
                    if(response == null)
                        return false;
                    RemoteModel.Model.DeviceSettings settings = SenseNETProtocolToModelConverter.ConvertTelrovexSettings(response, _commandDevice.Settings.DevInfo.DeviceType);
                    // The polled address is written into the settings before they replace the
                    // repository device's Settings.
                    settings.DevInfo.DeviceAddress = this._commandDevice.Address;
                    // When no repository device exists, the reply still counts as success and the
                    // settings are not stored.
                    if (_repository.GetDevice(_commandDevice.Address) != null)
                    {
                        _repository.GetDevice(_commandDevice.Address).Settings = settings;
                        return true;
                    }
                    return true; //device doesn't exist
                }
            }  
            return false; //Reading Telrovex Settings failed - operation failed
        }

    }
}
