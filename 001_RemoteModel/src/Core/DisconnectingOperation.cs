using RemoteModel.Communications;
using RemoteModel.Exceptions;

namespace RemoteModel.Core
{
    /// <summary>
    /// Closes the link. It finishes when the manager reports the link down, whatever the event's
    /// error, or with DisconnectingRemoteModelException when Timeouts.Disconnection passes first.
    /// </summary>
    public class DisconnectingOperation : BaseOperation
    {
        private DisconnectionState _disconnState;

        #region Constructor

        public DisconnectingOperation(ITimer timeoutTimer, IComManager comManager)
        {
            Operation = MainState.Disconnecting;
            _timeoutTimer = timeoutTimer;
            _comManager = comManager;
            _disconnState = DisconnectionState.Idle;
        }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// On Telrovex links the manager reports the link down inside Disconnect, so the operation
        /// may finish before Start returns.
        /// </summary>
        public override void Start()
        {
            _disconnState = DisconnectionState.WaitingForDisconnection;
            _timeoutTimer.Start(Timeouts.Disconnection);
            _comManager.Disconnect();
        }

        public override void HandleConnectionChanged(ConnectionEventArgs e)
        {
            // A late session start (still connected) does not end the wait.
            if (_disconnState == DisconnectionState.WaitingForDisconnection && !_comManager.IsConnected)
            {
                _timeoutTimer.Stop();
                _disconnState = DisconnectionState.Idle;
                OnOperationFinished(Operation);
            }
        }

        public override void HandleTimeoutExpired()
        {
            if (_disconnState == DisconnectionState.WaitingForDisconnection)
            {
                _disconnState = DisconnectionState.Error;
                OnOperationFinished(Operation, new DisconnectingRemoteModelException());
            }
        }

        #endregion
    }
}
