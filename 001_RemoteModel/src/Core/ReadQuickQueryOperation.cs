using System;
using System.Linq;
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Helpers;
using RemoteModel.Exceptions;
using SenseNET;
using RemoteModel.Model;

namespace RemoteModel.Core
{
    /// <summary>
    /// Class that implements the read quick query operation.
    /// </summary>
    public class ReadQuickQueryOperation : BaseOperation
    {
        #region Attributes

        /// <summary>
        /// Query states.
        /// </summary>
        ScanState _queryState;

        /// <summary>
        /// Used to avoid events.
        /// </summary>
        bool _blocking;

        #endregion

        #region Operation Interface

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="repository">Repository to obtain the device.</param>
        /// <param name="comManager">The CommanManager to do the sends.</param>
        /// <param name="timeoutTimer">The timer for unexpected situations.</param>
        /// <param name="deviceAddress">The device address to send the command.</param>
        public ReadQuickQueryOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, byte deviceAddress)
        {
            // Set data.
            Operation = MainState.ReadingQuickQuery;

            // _queryState is set in Start, not here.
            _timeoutTimer = timeoutTimer;
            _comManager = comManager;
            _repository = repository;
            _commandState = CommandState.SendingCommand;
            _commandAddress = deviceAddress;
        }

        /// <summary>
        /// Start the operation.
        /// It sends a request to the device with the address 0.
        /// </summary>
        public override void Start()
        {
            // Wait 5s for the response.
            _timeoutTimer.Start(Timeouts.ReadQuickQueryResponse);

            // V3 is compatible with PCI2.2
            if ((DeviceType)_comManager.DisplayType == DeviceType.SMARTsense_Monitor)
            {
                // A SMARTsense_Monitor connection is queried with V3 first. If that NACKs with a
                // SenseNET timeout, HandleMessageReceived falls back to V2. Other connections
                // start with V2.
                _queryState = ScanState.QueryingV3;
                _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateQueryV3Poll(_commandAddress));
            }
            else
            {
                _queryState = ScanState.QueryingV2;
                _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateQueryV2Poll(_commandAddress));
            }
        }

        /// <summary>
        /// Handle the MessageSend command.
        /// It change the CommandState depending on the operation state a put the corresponding timer watch.
        /// </summary>
        /// <param name="message">The message SenseNET that was sent.</param>
        public override void HandleMessageSent(byte[] message)
        {
            if (_commandState == CommandState.SendingCommand)
            {
                _commandState = CommandState.WaitingForResponse;
                _timeoutTimer.Stop();
                // The timer resets to 5 s after every send. This includes the V3 follow-up, which
                // set 15 s before sending.
                _timeoutTimer.Start(Timeouts.ReadQuickQueryResponse);
            }
            else
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleMessageSent", "Unexpected message sent in read quick query operation.");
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
                    DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleTimeoutExpired", "Unexpected timeout in read quick query operation.");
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
            // This drops a call that arrives while an earlier one is still running, e.g. one
            // triggered from within OnOperationFinished or a send. The flag is cleared on each
            // normal return.
            if (_blocking)
            {
                return;
            }

            _blocking = true;

            // Try compatible with v3
            // In V3 platform, an error in the query means that PCI2.2 is not supported
            if (nack == PCInterfaceProtocol.NACKErrorCode.SenseNETTimeout)
            {
                // Try waiting
                if (_queryState == ScanState.QueryingV3)
                {
                    // On a V3 timeout, V2 is tried once with a fresh 5 s timer. A timeout during
                    // V2 ends the operation.
                    _timeoutTimer.Stop();
                    _timeoutTimer.Start(Timeouts.ReadQuickQueryResponse);

                    _queryState = ScanState.QueryingV2;
                    _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateQueryV2Poll(_commandAddress));

                    _blocking = false;
                }
                else
                {
                    _commandState = CommandState.Idle;
                    OnOperationFinished(this.Operation, new TimeoutRemoteModelException());
                    _blocking = false;
                }
            }
            else
            {
                // Each reply ends the wait; only the V3 follow-up of a multisense device waits
                // again.
                _commandState = CommandState.Idle;
                switch (_queryState)
                {
                    case ScanState.QueryingV2:
                        bool isMultisense = false;
                        try
                        {
                            // Query server for a new device
                            if (!(CanProcessQueryResponse(message, out isMultisense)))
                            {
                                DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleMessageReceived", "Some error has ocurred during the query decodification. Device address: " + _commandAddress);
                                OnOperationFinished(this.Operation, new ResponseProcessingRemoteModelException());
                                break;
                            }
                        }
                        // If an error occurs, an ResponseProcessingRemoteModelException will be thrown.
                        catch (SenseNETProtocolException senseNETException)
                        {
                            DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleMessageReceived", "SenseNETProtocolException catched in Query response processing. Exception: " + senseNETException.Message);
                            OnOperationFinished(this.Operation, new ResponseProcessingRemoteModelException());
                            break;
                        }


                        // A non-multisense device is finished after V2. A multisense one gets a V3
                        // query for more information, and that reply ends the operation.
                        if (!(isMultisense))
                        {
                            // Operation finished
                            OnOperationFinished(this.Operation, null);
                        }
                        else
                        {
                            // Query for more info about the multisense
                            _commandState = CommandState.SendingCommand;
                            _queryState = ScanState.QueryingV3;
                            // The 15 s covers the send, and HandleMessageSent then shortens it to
                            // 5 s.
                            _timeoutTimer.Start(ResponseTimeout);
                            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateQueryV3Poll(_commandAddress));
                        }
                        break;
                    case ScanState.QueryingV3:
                        try
                        {
                            // Query server for a new device
                            if (!(CanProcessQueryV3Response(message)))
                            {
                                DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleMessageReceived", "Some error has ocurred during the query decodification. Device address: " + _commandAddress);
                                OnOperationFinished(this.Operation, new ResponseProcessingRemoteModelException());
                                break;
                            }
                        }
                        // If an error occurs, an ResponseProcessingRemoteModelException will be thrown.
                        catch (SenseNETProtocolException senseNETException)
                        {
                            DebugTrace.WriteLine(DebugTrace.TraceType.Exception, this.ToString(), "HandleMessageReceived", "SenseNETProtocolException catched in Query response processing. Exception: " + senseNETException.Message);
                            OnOperationFinished(this.Operation, new ResponseProcessingRemoteModelException());
                            break;
                        }

                        OnOperationFinished(this.Operation, null);
                        break;
                }

                _blocking = false;
            }
        }

        /// <summary>
        /// Process the QueryResponse and stores the result in the repository.
        /// </summary>
        /// <param name="message">The message received.</param>
        /// <param name="isMultisense">Indicates if the device is multisense.</param>
        /// <returns>True if the message was processed.</returns>
        private bool CanProcessQueryResponse(byte[] message, out bool isMultisense)
        {
            isMultisense = false;

            // With address 0, any valid message of type Query is accepted whatever address it
            // carries. Other addresses must pass IsExpectedMsg.
            if (SenseNETProtocol.IsValidMsg(message))
            {
                // Address 0 or small fixed address packets.
                if ((_commandAddress == 0 && SenseNETDecodingTools.DecodeMessageType(message) == Command.Query) || SenseNETProtocol.IsExpectedMsg(Command.Query, _commandAddress, message))
                {
                    SenseNET.DeviceInfo deviceInfo = null;
                    Device convertedDevice = null;

                    // It can throw execption if the message cannot be decoded.
                    deviceInfo = SenseNETMessageDecoding.DecodeQueryResponse(message);

                    // Something went wrong on the decoding step.
                    if (deviceInfo == null)
                    {
                        return false;
                    }

                    // isMultisense comes from the converter. A Multisense device is added after
                    // its V3 reply.
                    convertedDevice = SenseNETProtocolToModelConverter.CreateNewDevice(deviceInfo, _commandAddress, out isMultisense);
                    if (convertedDevice != null)
                        _repository.AddDevice(convertedDevice);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Process the QueryV3Response and stores the result in the repository.
        /// </summary>
        /// <param name="message">The message received.</param>
        /// <returns>True if the message was processed.</returns>
        private bool CanProcessQueryV3Response(byte[] message)
        {
            if (SenseNETProtocol.IsValidMsg(message) &&
                SenseNETProtocol.IsExpectedMsg(Command.QueryV3, _commandAddress, message))
            {
                Device convertedDevice = null;

                // It can throw execption if the message cannot be decoded.
                convertedDevice = SenseNETProtocolToModelConverter.CreateNewMSDevice(SenseNETMessageDecoding.DecodeQueryV3Response(message), _commandAddress);

                _repository.AddDevice(convertedDevice);

                return true;
            }
            return false;
        }
        #endregion
    }
}
