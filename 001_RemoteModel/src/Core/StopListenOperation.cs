/*
 * Calls StopListen on the com manager with a response timeout running. A sent report that arrives
 * while the state is SendingCommand stops the timer and finishes without error. An expiry first
 * moves the state to Idle and finishes with a TimeoutRemoteModelException, so only one of the two
 * outcomes can occur.
 */
using RemoteModel.Communications;
using RemoteModel.Exceptions;
using RemoteModel.Helpers;
using System.Threading;

namespace RemoteModel.Core
{
    /// <summary>
    /// Takes the PC interface out of listening mode. It finishes as soon as the interface reports
    /// a message sent.
    /// </summary>
    public class StopListenOperation : BaseOperation
    {
        #region Constructors

        /// <summary>
        /// The state starts as SendingCommand, and both handlers test it before acting. Start must
        /// be called to send anything.
        /// </summary>
        public StopListenOperation(IComManager comManager, ITimer timeoutTimer)
        {
            this.Operation = MainState.StoppingListen;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _commandState = CommandState.SendingCommand;
        }

        #endregion

        #region Overrides

        public override void Start()
        {
            _timeoutTimer.Start(ResponseTimeout);
            _comManager.StopListen();
        }

        public override void HandleMessageSent(byte[] message)
        {
            if (_commandState == CommandState.SendingCommand)
            {
                _timeoutTimer.Stop();
                OnOperationFinished(this.Operation);
            }
            else
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleMessageSent", "Unexpected message sent in stop listen operation.");
        }

        /// <summary>
        /// After a timeout the state is Idle, so a late sent report is logged instead of finishing
        /// the operation a second time.
        /// </summary>
        public override void HandleTimeoutExpired()
        {
            if (_commandState == CommandState.SendingCommand)
            {
                _commandState = CommandState.Idle;
                OnOperationFinished(this.Operation, new TimeoutRemoteModelException());
            }
            else
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleTimeoutExpired", "Unexpected timeout in stop listen operation.");
        }

        #endregion
    }
}
