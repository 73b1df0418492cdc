using System;
using System.Xml.Serialization;

namespace RemoteModel.Model
{
    /// <summary>
    /// Chart Record Details abstract class
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(TelrovexChartRecord))]
    [XmlInclude(typeof(MultisenseChartRecord))]
    [XmlInclude(typeof(HSSD2ChartRecord))]
    public abstract class ChartRecord : Helpers.BindableBase
    {

        /// <summary>
        /// The status of the chart record: 
        /// </summary>
        protected bool _areSamples;

        /// <summary>
        /// The sample count
        /// </summary>
        protected int _numberOfSamples;

        /// <summary>
        /// The chart time
        /// </summary>
        protected double _chartRate;

        /// <summary>
        /// The most recent sample recorded
        /// </summary>
        protected DateTime _newestSample;

        /// <summary>
        /// The oldest sample recorded
        /// </summary>
        protected DateTime _oldestSample;

        /// <summary>
        /// Detector level Y axis values
        /// </summary>
        protected ChartLine _detectorLevel;

        /// <summary>
        /// Fire1 Y axis values
        /// </summary>
        protected ChartLine _fire1;

        /// <summary>
        /// Flow Y axis values
        /// </summary>
        protected ChartLine _flow;

        /// <summary>
        /// All ChartLines Y axis values
        /// </summary>
        protected System.Collections.ObjectModel.ObservableCollection<ChartLine> _chartRecordPercentageList;

        /// <summary>
        /// The status of the chart record: 
        /// </summary>
        public bool AreSamples
        {
            get { return _areSamples; }
            // Changes here go through SetProperty; derived classes that write the backing fields
            // directly skip it.
            set { SetProperty(ref _areSamples, value); }
        }

        /// <summary>
        /// The sample count
        /// </summary>
        public int NumberOfSamples
        {
            get { return _numberOfSamples; }
            // Derived classes keep this equal to the detector level count; the other lines are not
            // counted.
            set { SetProperty(ref _numberOfSamples, value); }
        }

        /// <summary>
        /// The chart time
        /// </summary>
        public double ChartRate
        {
            get { return _chartRate; }
            set { SetProperty(ref _chartRate, value); }
        }

        /// <summary>
        /// The most recent sample recorded
        /// </summary>
        public DateTime NewestSample
        {
            // Taken from the last detector level sample by position, not by comparing times.
            get { return _newestSample; }
            set { SetProperty(ref _newestSample, value); }
        }

        /// <summary>
        /// The oldest sample recorded
        /// </summary>
        public DateTime OldestSample
        {
            // Taken from the first detector level sample.
            get { return _oldestSample; }
            set { SetProperty(ref _oldestSample, value); }
        }

        /// <summary>
        /// Detector level Y axis values
        /// </summary>
        public ChartLine DetectorLevel
        {
            get { return _detectorLevel; }
            // Replacing a line here does not update ChartRecordPercentageList, which keeps the old
            // instance. The same holds for Fire1 and Flow.
            set { SetProperty(ref _detectorLevel, value); }
        }

        /// <summary>
        /// Fire1 Y axis values
        /// </summary>
        public ChartLine Fire1
        {
            get { return _fire1; }
            set { SetProperty(ref _fire1, value); }
        }

        /// <summary>
        /// Flow Y axis values
        /// </summary>
        public ChartLine Flow
        {
            get { return _flow; }
            set { SetProperty(ref _flow, value); }
        }
        /// <summary>
        /// All ChartLines Y axis values
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ChartLine> ChartRecordPercentageList
        {
            // Null until a derived constructor builds it. XmlSerializer reads each property on its
            // own, so after loading, this list holds different instances from DetectorLevel, Fire1
            // and Flow.
            get { return _chartRecordPercentageList; }
            set { SetProperty(ref _chartRecordPercentageList, value); }
        }

        /// <summary>
        /// Clear the data from chart.
        /// </summary>
        public abstract void ClearChartSamples();

    }
}
