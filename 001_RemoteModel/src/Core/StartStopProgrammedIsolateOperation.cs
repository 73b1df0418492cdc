/*
 * Sends one programmed-isolate poll to a single device address, carrying the requested on or off
 * flag. The operation finishes as soon as the interface reports the poll as sent, without waiting
 * for a device reply. If the response timeout expires first, it finishes with a
 * TimeoutRemoteModelException, and any event after that is only logged.
 */
using RemoteModel.Communications;
using RemoteModel.Exceptions;
using RemoteModel.Helpers;
using System.Threading;

namespace RemoteModel.Core
{
    public class StartStopProgrammedIsolateOperation : BaseOperation
    {
        #region Attributes

        /// <summary>
        /// Value written into the poll; whether it starts or stops isolation is left to the
        /// encoder.
        /// </summary>
        private bool _programmedIsolate;

        #endregion

        #region Constructor

        public StartStopProgrammedIsolateOperation(IComManager comManager, ITimer timeoutTimer, byte commandAddress, bool programmedIsolate)
        {
            this.Operation = MainState.StartingStopingProgrammedIsolate;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _commandState = CommandState.SendingCommand;
            _commandAddress = commandAddress;
            _programmedIsolate = programmedIsolate;
        }

        #endregion

        public override void Start()
        {
            _timeoutTimer.Start(ResponseTimeout);
            // The encoded poll is kept in _commandSent as it is sent.
            _comManager.SendSenseNETMessage(_commandSent = SenseNET.SenseNETMessageEncoding.CreateProgrammedIsolatePoll(_commandAddress, _programmedIsolate));
        }

        public override void HandleMessageSent(byte[] message)
        {
            // Success depends only on the sent report arriving while the state is still
            // SendingCommand, as set by the constructor.
            if (_commandState == CommandState.SendingCommand)
            {
                _timeoutTimer.Stop();
                OnOperationFinished(this.Operation);
            }
            else
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleMessageSent", "Unexpected message sent in Programmed Isolate operation.");
        }

        public override void HandleTimeoutExpired()
        {
            // Moving to Idle first makes a sent report that arrives after the timeout go to the
            // logging branch, so the operation cannot finish twice.
            if (_commandState == CommandState.SendingCommand)
            {
                _commandState = CommandState.Idle;
                OnOperationFinished(this.Operation, new TimeoutRemoteModelException());
            }
            else
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleTimeoutExpired", "Unexpected timeout in Programmed Isoalte operation.");
        }
    }
}
