/*
 * Runs a device reset. Start arms the timeout timer and sends a reset poll to the command address.
 * The HandleMessageSent and HandleTimeoutExpired overrides then react to the send acknowledgement
 * or to the timer running out. On a Telrovex connection, the first acknowledgement triggers a
 * second, command-module reset poll, and the operation finishes on the next acknowledgement.
 * OnOperationFinished reports the outcome: null for success, or a timeout exception if the timer
 * expires while still in SendingCommand.
 */
using RemoteModel.Exceptions;
using RemoteModel.Helpers;
using RemoteModel.Communications;
using RemoteModel.Core;
using SenseNET;

namespace RemoteModel.Core
{
    public class ResetOperation : BaseOperation
    {
        /// <summary>
        /// Set once the command-module reset has been sent. Without it, the Telrovex branch would
        /// resend on every acknowledgement and never finish.
        /// </summary>
        bool IsTelrovexCMGlobalReset;
        public ResetOperation(IComManager comManager, ITimer timeoutTimer, byte commandAddress)
        {
            Operation = MainState.Resetting;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _commandState = CommandState.SendingCommand;
            _commandAddress = commandAddress;
        }

        public override void Start()
        {
            // Cleared on each start so a reused instance repeats both Telrovex sends.
            IsTelrovexCMGlobalReset = false;
            _commandState = CommandState.SendingCommand;
            _timeoutTimer.Start(ResponseTimeout);
            _comManager.SendSenseNETMessage(_commandSent = SenseNETMessageEncoding.CreateResetPoll(_commandAddress));
        }

        public override void HandleMessageSent(byte[] message)
        {
            if (_commandState == CommandState.SendingCommand)
            {
                // Stopping here keeps the pending timeout from also ending the operation after its
                // acknowledgement.
                _timeoutTimer.Stop();
                // On a Telrovex connection the first acknowledgement sends the command-module
                // reset. The state stays SendingCommand, so that second acknowledgement also lands
                // here and finishes the operation.
                if (_comManager.DeviceConnectionType == DeviceConnection.Telrovex && !IsTelrovexCMGlobalReset)
                {
                    IsTelrovexCMGlobalReset = true;
                    // Each send gets its own 15000 ms window, so a Telrovex reset can take up to
                    // 30 s.
                    _timeoutTimer.Start(ResponseTimeout);
                     _comManager.SendSenseNETMessage(_commandSent = SenseNETMessageEncoding.CreateCommandModuleResetPoll());
                }
                else
                {
                    DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageSent", "Reset message ACK received.");
                    // A null error signals that the reset succeeded.
                    OnOperationFinished(Operation, null);
                }
            }
            else
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageSent", "Unexpected message sent in reset operation.");
            }
        }

        public override void HandleTimeoutExpired()
        {
            if (_commandState == CommandState.SendingCommand)
            {
                // Leaving SendingCommand means a late acknowledgement goes to the
                // unexpected-message branch, so the operation does not finish a second time.
                _commandState = CommandState.Idle;
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleTimeoutExpired", "Timeout expired while waiting Reset message ACK. [Timeout: " + ResponseTimeout + " ms]");
                OnOperationFinished(Operation, new TimeoutRemoteModelException());
            }
            else
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleTimeoutExpired", "Unexpected timeout in reset operation.");
            }
        }
    }
}
