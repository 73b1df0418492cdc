using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Model;
using SenseNET;

namespace RemoteModel.Core
{
    /// <summary>
    /// Erases the device's event log with one poll. Once the device acknowledges, the log kept for
    /// the device is emptied too.
    /// </summary>
    public class EraseEventLogOperation : EraseRecordOperation
    {
        #region Constructor

        public EraseEventLogOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, Device device)
            : base(MainState.ErasingEventLog, repository, comManager, timeoutTimer, device)
        {
        }

        #endregion

        protected override Command EraseCommand
        {
            get { return Command.EraseEventLog; }
        }

        protected override byte[] CreateErasePoll()
        {
            return SenseNETMessageEncoding.CreateEraseEventLogPoll(_commandAddress);
        }

        protected override void ClearRecord()
        {
            _commandDevice.DeviceEventLog.ClearList();
        }
    }
}
