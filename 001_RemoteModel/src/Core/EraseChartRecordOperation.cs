using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Model;
using SenseNET;

namespace RemoteModel.Core
{
    /// <summary>
    /// Erases the detector's chart record with one poll. Once the device acknowledges, the samples
    /// of the chart kept for the detector (and of a Multisense detector's OfflineChart) are cleared too.
    /// </summary>
    public class EraseChartRecordOperation : EraseRecordOperation
    {
        #region Constructor

        public EraseChartRecordOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, Device device)
            : base(MainState.ErasingChartRecord, repository, comManager, timeoutTimer, device)
        {
        }

        #endregion

        protected override Command EraseCommand
        {
            get { return Command.EraseChartRecord; }
        }

        protected override byte[] CreateErasePoll()
        {
            return SenseNETMessageEncoding.CreateEraseChartRecordPoll(_commandAddress);
        }

        protected override void ClearRecord()
        {
            Detector detector = _commandDevice as Detector;
            if (detector != null && detector.Chart != null)
                detector.Chart.ClearChartSamples();
            MultisenseDetector multisense = _commandDevice as MultisenseDetector;
            if (multisense != null && multisense.OfflineChart != null)
                multisense.OfflineChart.ClearChartSamples();
        }
    }
}
