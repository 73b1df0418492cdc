/*
 * Sends a single execute-operation poll that starts pipe calibration on the device at the given
 * address. The operation finishes as soon as the interface reports the poll as sent, and no device
 * reply is awaited here. If the response timeout expires first, it finishes with a
 * TimeoutRemoteModelException and later events are only logged.
 */
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Exceptions;
using RemoteModel.Helpers;
using RemoteModel.Model;
using System.Threading;
using SenseNET;

namespace RemoteModel.Core
{
    public class StartPipeCalibrationOperation : BaseOperation
    {
        #region Constructor

        public StartPipeCalibrationOperation(IComManager comManager, ITimer timeoutTimer, byte commandAddress)
        {
            this.Operation = MainState.StartingPipeCalibration;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _commandState = CommandState.SendingCommand;
            _commandAddress = commandAddress;
        }

        #endregion

        public override void Start()
        {
            _timeoutTimer.Start(ResponseTimeout);
            // The encoded poll is also kept in _commandSent as it is sent.
            _comManager.SendSenseNETMessage(_commandSent = SenseNETMessageEncoding.CreateExecuteOperationPoll(_commandAddress, ExecuteOperationID.START_PIPE_CALIBRATION));
        }

        public override void HandleMessageSent(byte[] message)
        {
            // Completion is judged only by the poll leaving the interface, so a device that
            // ignores the command still counts as success.
            if (_commandState == CommandState.SendingCommand)
            {
                _timeoutTimer.Stop();
                OnOperationFinished(this.Operation);
            }
            else
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleMessageSent", "Unexpected message sent in PipeCalibration operation.");
        }

        public override void HandleTimeoutExpired()
        {
            // Setting Idle here makes a sent report that arrives after the timeout fall to the
            // logging branch, so the operation is not finished twice.
            if (_commandState == CommandState.SendingCommand)
            {
                _commandState = CommandState.Idle;
                OnOperationFinished(this.Operation, new TimeoutRemoteModelException());
            }
            else
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleTimeoutExpired", "Unexpected timeout in PipeCalibration operation.");
        }
    }
}
