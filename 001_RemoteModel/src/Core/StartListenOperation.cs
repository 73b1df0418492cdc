/*
 * Puts the PC interface into listening mode by calling Listen on the com manager under a response
 * timeout. The operation finishes successfully when the interface reports a message sent, or with
 * a TimeoutRemoteModelException if the timer expires first.
 */
using RemoteModel.Communications;
using RemoteModel.Exceptions;
using RemoteModel.Helpers;
using System.Threading;

namespace RemoteModel.Core
{
    public class StartListenOperation : BaseOperation
    {
        #region Contructor

        public StartListenOperation(IComManager comManager, ITimer timeoutTimer)
        {
            this.Operation = MainState.Listening;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _commandState = CommandState.SendingCommand;
        }

        #endregion

        #region Overrides

        public override void Start()
        {
            _timeoutTimer.Start(ResponseTimeout);
            _comManager.Listen();
        }

        public override void HandleMessageSent(byte[] message)
        {
            // Success needs the state set in the constructor. After a timeout has moved the state
            // to Idle, a late sent event is only logged.
            if (_commandState == CommandState.SendingCommand)
            {
                _timeoutTimer.Stop();
                OnOperationFinished(this.Operation);
            }
            else
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleMessageSent", "Unexpected message sent in listen operation.");
        }

        public override void HandleTimeoutExpired()
        {
            // Moving to Idle before finishing means a later sent report cannot also finish the
            // operation.
            if (_commandState == CommandState.SendingCommand)
            {
                _commandState = CommandState.Idle;
                OnOperationFinished(this.Operation, new TimeoutRemoteModelException());
            }
            else
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleTimeoutExpired", "Unexpected timeout in listen operation.");
        }

        #endregion
    }
}
