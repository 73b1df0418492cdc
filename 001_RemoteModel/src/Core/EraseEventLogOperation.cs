using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Exceptions;
using RemoteModel.Helpers;
using RemoteModel.Model;
using SenseNET;

namespace RemoteModel.Core
{
    /// <summary>
    /// Erases the device's event log with one poll. Once the device acknowledges, the log kept for
    /// the device is emptied too.
    /// </summary>
    public class EraseEventLogOperation : BaseOperation
    {
        #region Constructor

        public EraseEventLogOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, Device device)
        {
            Operation = MainState.ErasingEventLog;
            _repository = repository;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _commandDevice = device;
            _commandAddress = device.Address;
        }

        #endregion

        public override void Start()
        {
            _commandState = CommandState.SendingCommand;
            _timeoutTimer.Start(ResponseTimeout);
            _comManager.SendSenseNETMessage(_commandSent = SenseNETMessageEncoding.CreateEraseEventLogPoll(_commandAddress));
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
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageSent", "Unexpected message sent in erase event log operation.");
        }

        /// <summary>
        /// Only an acknowledgement of the erase poll from the device counts as success; a NACK or
        /// any other reply ends the operation with an error.
        /// </summary>
        public override void HandleMessageReceived(byte[] message, PCInterfaceProtocol.NACKErrorCode? nack)
        {
            if (_commandState == CommandState.Idle)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageReceived", "Unexpected message received in erase event log operation.");
                return;
            }
            _commandState = CommandState.Idle;
            if (nack == PCInterfaceProtocol.NACKErrorCode.SenseNETTimeout)
                OnOperationFinished(Operation, new TimeoutRemoteModelException());
            else if (nack == null && SenseNETProtocol.IsValidMsg(message) && SenseNETDecodingTools.DecodeStartChar(message) == StartChar.BasicResponse
                     && SenseNETProtocol.IsExpectedMsg(Command.EraseEventLog, _commandAddress, message))
            {
                _commandDevice.DeviceEventLog.ClearList();
                OnOperationFinished(Operation, null);
            }
            else
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageReceived", "Erase event log not acknowledged.");
                OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
            }
        }

        public override void HandleTimeoutExpired()
        {
            if (_commandState != CommandState.Idle)
            {
                _commandState = CommandState.Idle;
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleTimeoutExpired", "Timeout expired while waiting the erase event log ACK. [Timeout: " + ResponseTimeout + " ms]");
                OnOperationFinished(Operation, new TimeoutRemoteModelException());
            }
            else
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleTimeoutExpired", "Unexpected timeout in erase event log operation.");
        }
    }
}
