/*
 * Sends one isolate poll and finishes on its send confirmation. Start arms the timer with
 * ResponseTimeout and hands the poll to the communications manager. HandleMessageSent then stops
 * the timer and reports success. HandleTimeoutExpired reports a timeout if the send was never
 * confirmed. The constructor, not Start, puts _commandState in SendingCommand, and both handlers
 * act only while it holds.
 */
using RemoteModel.Communications;
using RemoteModel.Exceptions;
using RemoteModel.Helpers;
using SenseNET;

namespace RemoteModel.Core
{
    /// <summary>
    /// Isolates or de-isolates one device, as the isolate flag says. The operation completes as
    /// soon as the poll has been sent; no reply is awaited.
    /// </summary>
    public class IsolateOperation : BaseOperation
    {
        #region Attributes

        /// <summary>
        /// Passed unchanged to CreateIsolatePoll together with the address.
        /// </summary>
        private bool _isolate;

        #endregion

        #region Constructor

        public IsolateOperation(IComManager comManager, ITimer timeoutTimer, byte commandAddress, bool isolate)
        {
            Operation = MainState.Isolating;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _commandState = CommandState.SendingCommand;
            _commandAddress = commandAddress;
            _isolate = isolate;
        }

        #endregion

        public override void Start()
        {
            _timeoutTimer.Start(ResponseTimeout);
            _comManager.SendSenseNETMessage(_commandSent = SenseNETMessageEncoding.CreateIsolatePoll(_commandAddress, _isolate));
        }

        public override void HandleMessageSent(byte[] message)
        {
            if (_commandState == CommandState.SendingCommand)
            {
                _timeoutTimer.Stop();
                // No reply follows, so the send confirmation alone ends the operation without an
                // error.
                OnOperationFinished(Operation);
            }
            else
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageSent", "Unexpected message sent in isolate operation.");
        }

        public override void HandleTimeoutExpired()
        {
            if (_commandState == CommandState.SendingCommand)
            {
                // Going Idle first means a second timeout is only logged instead of finishing the
                // operation again.
                _commandState = CommandState.Idle;
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleTimeoutExpired", "Timeout expired while waiting Isolate message ACK. [Timeout: " + ResponseTimeout + " ms]");
                OnOperationFinished(Operation, new TimeoutRemoteModelException());
            }
            else
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleTimeoutExpired", "Unexpected timeout in isolate operation.");
        }
    }
}
