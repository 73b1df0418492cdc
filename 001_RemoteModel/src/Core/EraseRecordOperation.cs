using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Exceptions;
using RemoteModel.Helpers;
using RemoteModel.Model;
using SenseNET;

namespace RemoteModel.Core
{
    /// <summary>
    /// Erases one record of a device (its event log or chart record) with one poll. Once the
    /// device acknowledges, the copy kept for the device is emptied too.
    /// </summary>
    public abstract class EraseRecordOperation : BaseOperation
    {
        #region Constructor

        protected EraseRecordOperation(MainState operation, IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, Device device)
        {
            Operation = operation;
            _repository = repository;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _commandDevice = device;
            _commandAddress = device.Address;
        }

        #endregion

        /// <summary>Command of the erase poll and of its acknowledgement.</summary>
        protected abstract Command EraseCommand { get; }

        protected abstract byte[] CreateErasePoll();

        /// <summary>Empties the copy of the record kept for the device.</summary>
        protected abstract void ClearRecord();

        public override void Start()
        {
            _commandState = CommandState.SendingCommand;
            _timeoutTimer.Start(ResponseTimeout);
            _comManager.SendSenseNETMessage(_commandSent = CreateErasePoll());
        }

        public override void HandleMessageSent(byte[] message)
        {
            if (_commandState == CommandState.SendingCommand)
            {
                _commandState = CommandState.WaitingForResponse;
                _timeoutTimer.Stop();
                _timeoutTimer.Start(ResponseTimeout);
            }
            else
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageSent", "Unexpected message sent in " + Operation + " operation.");
        }

        /// <summary>
        /// Only an acknowledgement of the erase poll from the device counts as success; a NACK or
        /// any other reply ends the operation with an error.
        /// </summary>
        public override void HandleMessageReceived(byte[] message, PCInterfaceProtocol.NACKErrorCode? nack)
        {
            if (_commandState == CommandState.Idle)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageReceived", "Unexpected message received in " + Operation + " operation.");
                return;
            }
            _commandState = CommandState.Idle;
            if (nack == PCInterfaceProtocol.NACKErrorCode.SenseNETTimeout)
                OnOperationFinished(Operation, new TimeoutRemoteModelException());
            else if (nack == null && SenseNETProtocol.IsValidMsg(message) && SenseNETDecodingTools.DecodeStartChar(message) == StartChar.BasicResponse
                     && SenseNETProtocol.IsExpectedMsg(EraseCommand, _commandAddress, message))
            {
                ClearRecord();
                OnOperationFinished(Operation, null);
            }
            else
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageReceived", Operation + " not acknowledged.");
                OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
            }
        }

        public override void HandleTimeoutExpired()
        {
            if (_commandState != CommandState.Idle)
            {
                _commandState = CommandState.Idle;
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleTimeoutExpired", "Timeout expired while waiting the " + Operation + " ACK. [Timeout: " + ResponseTimeout + " ms]");
                OnOperationFinished(Operation, new TimeoutRemoteModelException());
            }
            else
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleTimeoutExpired", "Unexpected timeout in " + Operation + " operation.");
        }
    }
}
