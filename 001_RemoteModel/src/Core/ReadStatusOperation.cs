/*
 * Drives a status read in two timed phases. Start arms the timer with ResponseTimeout and sends
 * the status poll. HandleMessageSent switches the timer to Timeouts.ReadStatusResponse for the
 * reply. HandleMessageReceived maps NACKs to exceptions, skips short frames and lets
 * CanProcessStatusResponse check, decode and store the reply. _commandState tracks the send and
 * reply phases for the timeout and sent handlers, while _statusState tells the message handler
 * which reply is awaited. Every path that ends the operation sets _commandState to Idle, so a
 * later timer tick is only logged.
 */
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Exceptions;
using RemoteModel.Helpers;
using RemoteModel.Model;
using PCInterfaceProtocol;
using SenseNET;
using Command = SenseNET.Command;

namespace RemoteModel.Core
{
    /// <summary>
    /// Sends a status poll to one Multisense detector and stores the decoded status as DevStatus on
    /// the repository's copy of the detector.
    /// </summary>
    public class ReadStatusOperation : BaseOperation
    {
        #region Fields

        /// <summary>
        /// Only ReadingGetStatus is acted on; in any other state a non-NACK message is logged as
        /// unexpected.
        /// </summary>
        private StatusState _statusState;

        #endregion

        #region Constructors

        public ReadStatusOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, MultisenseDetector detector)
        {
            Operation = MainState.ReadingStatus;
            _repository = repository;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _commandDevice = detector;
            _commandAddress = detector.Address;
            _commandState = CommandState.SendingCommand;
            // Until Start sets ReadingGetStatus, a non-NACK message that arrives is only logged.
            _statusState = StatusState.Idle;
        }

        #endregion

        public override void Start()
        {
            // The poll has 15 s to be sent. HandleMessageSent then allows 25 s for the reply.
            _timeoutTimer.Start(ResponseTimeout);
            // Set before the send: the message handler checks only _statusState, so a reply is
            // processed even if it arrives before HandleMessageSent runs.
            _statusState = StatusState.ReadingGetStatus;
            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateStatusPoll(_commandAddress));
        }

        public override void HandleMessageSent(byte[] message)
        {
            if (_commandState == CommandState.SendingCommand)
            {
                _commandState = CommandState.WaitingForResponse;
                _timeoutTimer.Stop();
                // From here the reply has Timeouts.ReadStatusResponse, and a timeout still ends
                // the operation through the WaitingForResponse case.
                _timeoutTimer.Start(Timeouts.ReadStatusResponse);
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
                    // Both the send phase and the reply phase end with
                    // TimeoutRemoteModelException.
                    _commandState = CommandState.Idle;
                    _statusState = StatusState.Idle;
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
                    _commandState = CommandState.Idle;
                    // ConnectionPending becomes a session error of ConnectingRemoteModelException,
                    // ResponseTimeout becomes a timeout, and every other NACK code becomes a
                    // processing error.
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
                        case StatusState.ReadingGetStatus:
                            // Core passes every message on in this state, so short frames that
                            // other devices send are skipped and the wait goes on.
                            if (SenseNETMessageDecoding.IsShortPollOrShortResponse(message))
                            {
                                return;
                            }

                            // Any other reply that is not this detector's status ends the
                            // operation with an error.
                            if (!CanProcessStatusResponse(message))
                            {
                                _commandState = CommandState.Idle;
                                OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
                                return;
                            }

                            // Success leaves both states Idle, so later timeouts and non-NACK
                            // messages are only logged.
                            _commandState = CommandState.Idle;
                            _statusState = StatusState.Idle;
                            OnOperationFinished(Operation);
                            break;
                        default:
                            DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageReceived", "Unexpected Status Response.");
                            break;
                    }
                }
            }
            catch (SenseNETProtocolException e)
            {
                // Decoding errors thrown by the protocol library end the operation as a processing
                // error; other exception types are not caught here.
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, ToString(), "HandleMessageReceived", "SenseNETProtocolException catched in status response processing. Exception: " + e.Message);
                _commandState = CommandState.Idle;
                OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
            }
        }

        /// <summary>
        /// Returns true only for a valid status response from _commandAddress that decodes to a
        /// status. When the repository holds no Multisense detector at that address, true is still
        /// returned but nothing is stored.
        /// </summary>
        private bool CanProcessStatusResponse(byte[] message)
        {
            // Both checks must pass. A valid frame from another address, or a reply carrying
            // another command, returns false without decoding.
            if (SenseNETProtocol.IsValidMsg(message) && SenseNETProtocol.IsExpectedMsg(Command.SN_DETECTOR_STATUS_RESPONSE, _commandAddress, message))
            {
                // A reply whose first byte is not a status TypeID decodes to null.
                var snDeviceStatus = SenseNETMessageDecoding.DecodeStatusResponse(message);
                if (snDeviceStatus == null)
                {
                    return false;
                }

                // The repository's detector for this address gets the status; the detector that
                // was passed in is left as it is.
                var detector = _repository.GetDevice(_commandAddress) as MultisenseDetector;
                if (detector != null)
                {
                    detector.DevStatus = SenseNETProtocolToModelConverter.ConvertStatus(snDeviceStatus);
                }
                return true;
            }
            return false;
        }
    }
}
