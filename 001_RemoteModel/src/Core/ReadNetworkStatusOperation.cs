/*
 * Reads the network status flags of one MultisenseDisplay and stores them on the repository's copy
 * of that display. Start arms the response timer and sends a GetNetworkStatusFlags poll.
 * HandleMessageSent switches to the read-status timeout and starts waiting. HandleMessageReceived
 * finishes on the first message it receives. A NACK, a timer expiry, a decoder exception or a
 * reply that does not answer this command from this address ends the operation with an exception.
 */
namespace RemoteModel.Core
{
    using Business;
    using Communications;
    using Exceptions;
    using Helpers;
    using Model;
    using PCInterfaceProtocol;
    using SenseNET;
    using Command = SenseNET.Command;

    public class ReadNetworkStatusOperation : BaseOperation
    {
        #region Constructors

        /// <summary>
        /// Requires a MultisenseDisplay because only that type is polled for network status here
        /// and receives the result.
        /// </summary>
        public ReadNetworkStatusOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, MultisenseDisplay display)
        {
            Operation = MainState.ReadingNetworkStatus;
            this._comManager = comManager;
            this._timeoutTimer = timeoutTimer;
            this._repository = repository;
            this._commandDevice = display;
            this._commandState = CommandState.SendingCommand;
        }

        #endregion

        public override void Start()
        {
            _timeoutTimer.Start(ResponseTimeout);
            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateGetNetworkStatusFlagsPoll(_commandDevice.Address));
        }

        public override void HandleMessageSent(byte[] message)
        {
            if (_commandState == CommandState.SendingCommand)
            {
                // Switching to WaitingForResponse before restarting the timer makes a later expiry
                // count as a missing reply.
                _commandState = CommandState.WaitingForResponse;
                _timeoutTimer.Stop();
                _timeoutTimer.Start(Timeouts.ReadStatusResponse);
            }
            else
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageSent", "Unexpected message sent in network status operation.");
            }
        }

        public override void HandleTimeoutExpired()
        {
            switch (_commandState)
            {
                case CommandState.SendingCommand:
                case CommandState.WaitingForResponse:
                    // Both active states end with a timeout; once Idle, a stray expiry is only
                    // traced.
                    _commandState = CommandState.Idle;
                    OnOperationFinished(Operation, new TimeoutRemoteModelException());
                    break;
                default:
                    DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleTimeoutExpired", "Unexpected timeout in read status operation.");
                    break;
            }
        }

        public override void HandleMessageReceived(byte[] message, NACKErrorCode? nack)
        {
            try
            {
                if (nack != null)
                {
                    // Any NACK ends the operation; only ConnectionPending and ResponseTimeout get
                    // their own exception types.
                    _commandState = CommandState.Idle;
                    switch (nack)
                    {
                        case NACKErrorCode.ConnectionPending:
                            OnOperationFinished(Operation, new ConnectingRemoteModelException(ConnectingRemoteModelException.ErrorType.SessionException, "The communication between the PC and the device can not be established."));
                            break;
                        case NACKErrorCode.ResponseTimeout:
                            OnOperationFinished(Operation, new TimeoutRemoteModelException());
                            break;
                        default:
                            OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
                            break;
                    }
                }
                else
                {
                    // Unlike the extended status read, short frames are not skipped: the first
                    // non-NACK message either matches or fails the operation.
                    if (!CanProcessNetworkStatusResponse(message))
                    {
                        _commandState = CommandState.Idle;
                        OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
                    }
                    else
                    {
                        _commandState = CommandState.Idle;
                        OnOperationFinished(Operation);
                    }
                }
            }
            catch (SenseNETProtocolException e)
            {
                // Decoder exceptions become a processing failure, so exactly one OperationFinished
                // is still raised.
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, ToString(), "HandleMessageReceived", "SenseNETProtocolException catched in network status response processing. Exception: " + e.Message);
                _commandState = CommandState.Idle;
                OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
            }
        }

        private bool CanProcessNetworkStatusResponse(byte[] message)
        {
            if (SenseNETProtocol.IsValidMsg(message) && SenseNETProtocol.IsExpectedMsg(Command.GetNetworkStatusFlags, _commandDevice.Address, message))
            {

                var netStatus = SenseNETProtocolToModelConverter.ConvertExtendedStatus(SenseNETMessageDecoding.DecodeGetNetworkStatusFlagsResponse(message));
                // The repository must hold a MultisenseDisplay at this address, since the as cast
                // yields null for any other type.
                var display = _repository.GetDevice(_commandDevice.Address) as MultisenseDisplay;
                display.NetworkStatus = netStatus;
                return true;
            }
            return false;
        }
    }
}
