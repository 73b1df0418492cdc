/*
 * Reads a detector's short-poll answer and copies its status, bargraph and fault bytes into the
 * repository's Detector. Start arms the short-poll timer, sets the reading state and sends the
 * poll. HandleMessageSent restarts that timer to wait for the reply. HandleMessageReceived ignores
 * frames from other addresses or that are too short, and finishes on the first remaining one,
 * succeeding only if it decodes as a short response. A _blocking flag makes the receive handler
 * drop messages that arrive while a previous one is still being handled. NACKs, timer expiries and
 * decoder exceptions end the operation with an exception.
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
    using DeviceStatus = RemoteModel.Model.DeviceStatus;

    public class ReadShortPollOperation : BaseOperation
    {
        #region Fields

        /// <summary>
        /// Only ReadingShortResponse is handled on receipt; Start sets it before sending the poll.
        /// </summary>
        private StatusState _statusState;
        private DeviceStatus _status;
        /// <summary>
        /// Set while HandleMessageReceived runs; a call that finds it set returns at once and that
        /// message is not processed.
        /// </summary>
        private bool _blocking;

        #endregion

        #region Constructors

        public ReadShortPollOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, Device device)
        {
            Operation = MainState.ReadingShortPoll;
            this._comManager = comManager;
            this._timeoutTimer = timeoutTimer;
            this._repository = repository;
            this._commandState = CommandState.SendingCommand;
            this._statusState = StatusState.Idle;
            this._commandDevice = device;
        }

        #endregion

        public override void Start()
        {
            // Timeouts.ReadingShortPoll is used both for the send and for the reply wait.
            _timeoutTimer.Start(Timeouts.ReadingShortPoll);
            _statusState = StatusState.ReadingShortResponse;
            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateShortPoll(_commandDevice.Address));
        }
        
        public override void HandleMessageSent(byte[] message)
        {
            if (_commandState == CommandState.SendingCommand)
            {
                _commandState = CommandState.WaitingForResponse;
                _timeoutTimer.Stop();
                // Restarted rather than left running, so the reply gets the full short-poll
                // timeout counted from the moment the poll was sent.
                _timeoutTimer.Start(Timeouts.ReadingShortPoll);
            }
            else
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageSent", "Unexpected message sent in status operation.");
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
            if (_blocking)
            {
                return;
            }

            _blocking = true;

            try
            {
                if (nack != null)
                {
                    // Any NACK ends the operation regardless of the reading state.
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
                    switch (_statusState)
                    {
                        case StatusState.ReadingShortResponse:

                            // Frames from other addresses, or shorter than 10 bytes, are ignored
                            // and the wait goes on; the flag is cleared before returning so that
                            // later messages are still handled.
                            if (!(SenseNETProtocol.IsExpectedAddress(_commandDevice.Address, message) && message.Length >= 10))
                            {
                                _blocking = false;
                                return;
                            }

                            // A frame that passes the address and length check but is not a valid
                            // short response ends the operation with a processing error.
                            if (!CanProcessShortResponse(message))
                            {
                                _commandState = CommandState.Idle;
                                OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
                                 _blocking = false;
                                return;
                            }

                            _commandState = CommandState.Idle;
                            OnOperationFinished(Operation);
                            break;
                        // Reached only when a message arrives before Start has set the reading
                        // state; it is only traced.
                        default:
                            DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageReceived", "Unexpected Status Response.");
                            break;
                    }
                }
            }
            catch (SenseNETProtocolException e)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, ToString(), "HandleMessageReceived", "SenseNETProtocolException catched in status response processing. Exception: " + e.Message);
                _commandState = CommandState.Idle;
                OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
            }
           
            // Cleared here after the normal and exception paths; the early returns above clear it
            // themselves.
            _blocking = false;
        }

        private bool CanProcessShortResponse(byte[] message)
        {
            if (SenseNETProtocol.IsValidMsg(message) && SenseNETMessageDecoding.IsShortPollOrShortResponse(message) && SenseNETProtocol.IsExpectedAddress(_commandDevice.Address, message))
            {
                _status = new DeviceStatus();
                byte faults = 0;
                byte bargraph = 0;
                BasicStatusFlags basicStatus = BasicStatusFlags.None;
                // The decoded status flags are cast back to a byte and stored raw with the
                // bargraph and fault bytes on the repository's Detector, which must be a Detector
                // at this address.
                SenseNETMessageDecoding.DecodeShortResponse(message, out basicStatus, out faults, out bargraph);
                (_repository.GetDevice(_commandDevice.Address) as Detector).ShortPoll.Status = (byte)basicStatus;
                (_repository.GetDevice(_commandDevice.Address) as Detector).ShortPoll.Bargraph = bargraph;
                (_repository.GetDevice(_commandDevice.Address) as Detector).ShortPoll.Faults = faults;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Decodes a GetStatus reply, converts it into _status by reference and stores it on the
        /// repository's MultisenseDetector; a null decode result counts as failure.
        /// </summary>
        private bool CanProcessStatusResponse(byte[] message)
        {
            if (SenseNETProtocol.IsValidMsg(message) && SenseNETProtocol.IsExpectedMsg(Command.GetStatus, _commandDevice.Address, message))
            {
                var snDeviceStatus = SenseNETMessageDecoding.DecodeStatusResponse(message);
                if (snDeviceStatus == null)
                {
                    return false;
                }

                SenseNETProtocolToModelConverter.ConvertStatus(snDeviceStatus, ref this._status);
                (_repository.GetDevice(_commandDevice.Address) as MultisenseDetector).DevStatus = _status;
                return true;
            }
            return false;
        }
    }
}
