/*
 * Sends one ExecuteOperation poll that asks the device at commandAddress to start fast learn, and
 * ends as soon as the link reports the poll as sent. The timeout timer covers the send: the sent
 * notification stops it and finishes without error, and if it expires first the operation finishes
 * with a TimeoutRemoteModelException.
 */
using RemoteModel.Communications;
using RemoteModel.Exceptions;
using RemoteModel.Helpers;
using SenseNET;

namespace RemoteModel.Core
{
    /// <summary>
    /// Asks one device to start fast learn. The operation completes once the poll has been sent;
    /// no reply from the device is awaited.
    /// </summary>
    public class StartFastLearnOperation : BaseOperation
    {
        #region Constructor

        public StartFastLearnOperation(IComManager comManager, ITimer timeoutTimer, byte commandAddress)
        {
            Operation = MainState.StartingFastLearn;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _commandState = CommandState.SendingCommand;
            _commandAddress = commandAddress;
        }

        #endregion

        public override void Start()
        {
            // The timer starts before the send, so a poll that is never reported as sent ends in a
            // timeout and does not leave the operation open.
            _timeoutTimer.Start(ResponseTimeout);
            _comManager.SendSenseNETMessage(_commandSent = SenseNETMessageEncoding.CreateExecuteOperationPoll(_commandAddress, ExecuteOperationID.START_FAST_LEARN));
        }

        public override void HandleMessageSent(byte[] message)
        {
            if (_commandState == CommandState.SendingCommand)
            {
                _timeoutTimer.Stop();
                OnOperationFinished(Operation);
            }
            else
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageSent", "Unexpected message sent in FastLearn operation.");
        }

        public override void HandleTimeoutExpired()
        {
            if (_commandState == CommandState.SendingCommand)
            {
                // Moving to Idle sends any later sent notification or second expiry into the
                // unexpected branch, where it is only traced.
                _commandState = CommandState.Idle;
                OnOperationFinished(Operation, new TimeoutRemoteModelException());
            }
            else
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleTimeoutExpired", "Unexpected timeout in FastLearn operation.");
        }
    }
}
