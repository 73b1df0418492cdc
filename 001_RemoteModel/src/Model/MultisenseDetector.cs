/*
 * Multisense detector model that holds a status and a second, offline chart alongside the
 * inherited settings and chart.
 */
using RemoteModel.Helpers;

namespace RemoteModel.Model
{
    public class MultisenseDetector : Detector
    {
        public int counter = 0;

        private DeviceStatus _devStatus;
        public DeviceStatus DevStatus
        {
            get { return _devStatus; }
            set { SetProperty(ref _devStatus, value); }
        }

        private ChartRecord _offlineChart;
        public ChartRecord OfflineChart
        {
            get { return _offlineChart; }
            set { SetProperty(ref _offlineChart, value); }
        }


        /// <summary>
        /// Every chart, settings and status member starts as an empty instance, so none is null
        /// after construction.
        /// </summary>
        public MultisenseDetector(byte address) : base(address)
        {
            Settings = new MultisenseDetectorSettings();
            Chart = new MultisenseChartRecord();
            OfflineChart = new MultisenseChartRecord();
            DevStatus = new DeviceStatus();
        }
    }
}
