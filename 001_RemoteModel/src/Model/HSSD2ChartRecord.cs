using RemoteModel.Helpers;
using System;
using System.Xml.Serialization;

namespace RemoteModel.Model
{
    /// <summary>
    /// Chart Record data for HSSD2 unit
    /// </summary>
    [System.Serializable]
    public class HSSD2ChartRecord : TelrovexChartRecord
    {
        #region Private fields

        /// <summary>
        /// Flow2 Y axis values
        /// </summary>
        private ChartLine _flow2;

        /// <summary>
        /// Flow3 Y axis values
        /// </summary>
        private ChartLine _flow3;

        /// <summary>
        /// Flow4 Y axis values
        /// </summary>
        private ChartLine _flow4;


        #endregion


        /// <summary>
        /// Flow2 Y axis values
        /// </summary>
        public ChartLine Flow2
        {
            // Null unless the record was built as Flow4 or Live.
            get { return _flow2; }
            set { SetProperty(ref _flow2, value); }
        }

        /// <summary>
        /// Flow3 Y axis values
        /// </summary>
        public ChartLine Flow3
        {
            get { return _flow3; }
            set { SetProperty(ref _flow3, value); }
        }

        /// <summary>
        /// Flow4 Y axis values
        /// </summary>
        public ChartLine Flow4
        {
            get { return _flow4; }
            set { SetProperty(ref _flow4, value); }
        }

        /// <summary>
        /// Initialize a HSSD2ChartRecord
        /// </summary>
        public HSSD2ChartRecord()
            : base()
        {
        }

        /// <summary>
        /// Initialize a new instance of the HSSD2ChartRecord
        /// </summary>
        /// <param name="type">The type of the sample</param>
        /// <param name="detectorLevel">Detector level Y axis values</param>
        /// <param name="flow1OrFire">If type is Fire then the Fire Y axis values, else flow1 values</param>
        /// <param name="flow2">Flow2 values</param>
        /// <param name="flow3">Flow3 values</param>
        /// <param name="flow4">Flow4 values</param>
        public HSSD2ChartRecord(SampleType type, ChartLine detectorLevel, ChartLine flow1OrFire, ChartLine flow2 = null, ChartLine flow3 = null, ChartLine flow4 = null)
            : base()
        {
            // base() sets no lines; the type must be set before CreatesChartLinesLists, which
            // picks the lines from it.
            this._tracesType = type;
            // Resolves to the five-argument overload below, so flow2 to flow4 default to null.
            this.CreatesChartLinesLists(detectorLevel, flow1OrFire, flow2, flow3, flow4);
            // Oldest and newest are taken by position, so detectorLevel must be in time order; a
            // null detectorLevel throws.
            if (detectorLevel.Count > 0)
            {
                AreSamples = true;
                _oldestSample = detectorLevel[0].X;
                _newestSample = detectorLevel[(detectorLevel.Count) - 1].X;
                _numberOfSamples = detectorLevel.Count;
            }
            else
                AreSamples = false;
        }

        /// <summary>
        /// Initialize a new instance of the HSSD2ChartRecord
        /// </summary>
        /// <param name="detectorLevel">Dector level values</param>
        /// <param name="fire">Fire values</param>
        /// <param name="flow1">Flow1 values</param>
        /// <param name="flow2">Flow2 values</param>
        /// <param name="flow3">Flow3 values</param>
        /// <param name="flow4">Flow4 values</param>
        public HSSD2ChartRecord(ChartLine detectorLevel, ChartLine fire, ChartLine flow1, ChartLine flow2, ChartLine flow3, ChartLine flow4)
            : base()
        {
            // Live records carry all six lines.
            this._tracesType = SampleType.Live;
            this.CreatesChartLinesLists(detectorLevel, fire, flow1, flow2, flow3, flow4);
            if (detectorLevel.Count > 0)
            {
                AreSamples = true;
                _oldestSample = detectorLevel[0].X;
                _newestSample = detectorLevel[(detectorLevel.Count) - 1].X;
                _numberOfSamples = detectorLevel.Count;
            }
            else
                AreSamples = false;
        }

        #region Public methods
        /// <summary>
        /// Adds a sample to chart record
        /// </summary>
        /// <param name="detectorLevel">Detector level</param>
        /// <param name="fire">Fire value</param>
        /// <param name="flow">Flow1 value</param>
        /// <param name="flow2">Flow2 value</param>
        /// <param name="flow3">Flow3 value</param>
        /// <param name="flow4">Flow4 value</param>
        /// <param name="time">Sample time</param>
        public void AddChartSample(double detectorLevel, double fire, double flow, double flow2, double flow3, double flow4, DateTime time)
        {
            try
            {
                // AreSamples is set first, so it stays true even if an add fails.
                AreSamples = true;
                // Lines are added in this order; a line the record does not have is skipped.
                this._detectorLevel.Add(new ChartSample(time, detectorLevel));
                if (this._fire1 != null)
                    this._fire1.Add(new ChartSample(time, fire));
                if (this._flow != null)
                    this._flow.Add(new ChartSample(time, flow));
                if (this._flow2 != null)
                    this._flow2.Add(new ChartSample(time, flow2));
                if (this._flow3 != null)
                    this._flow3.Add(new ChartSample(time, flow3));
                if (this._flow4 != null)
                    this._flow4.Add(new ChartSample(time, flow4));
                // Counts and times come from the detector level line only and bypass the property
                // setters.
                _oldestSample = _detectorLevel[0].X;
                _newestSample = _detectorLevel[(_detectorLevel.Count) - 1].X;
                _numberOfSamples = _detectorLevel.Count;
            }
            catch (Exception ex)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, ToString(), "AddChartSample", "Exception adding new sample in multisense chart record. Exception message: " + ex.Message);

                // Do nothing
            }
        }

        /// <summary>
        /// Clear chart samples
        /// </summary>
        public override void ClearChartSamples()
        {
            try
            {
                // A line the record does not have is skipped. AreSamples, NumberOfSamples and the
                // sample times are then reset as for a record built empty.
                foreach (ChartLine line in new[] { this._detectorLevel, this._fire1, this._flow, this._flow2, this._flow3, this._flow4 })
                    if (line != null)
                        line.Clear();
                AreSamples = false;
                _oldestSample = default(DateTime);
                _newestSample = default(DateTime);
                _numberOfSamples = 0;
            }
            catch (Exception ex)
            {
                // Write the exception to the debug trace
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, ToString(), "ClearChartSamples", "Chart Record Clear samples exception. Exception message: " + ex.Message);
                // Do nothing
            }
        }

        /// <summary>
        /// Creates chart live samples arrays
        /// </summary>
        /// <param name="detectorLevel">Detector level as a ChartLine</param>
        /// <param name="fireOrFlow">fire or flow values as a ChartLine</param>
        /// <param name="flow2">Flow2 values as a ChartLine</param>
        /// <param name="flow3">Flow3 values as a ChartLine</param>
        /// <param name="flow4">Flow4 values as a ChartLine</param>
        private void CreatesChartLinesLists(ChartLine detectorLevel, ChartLine fireOrFlow, ChartLine flow2 = null, ChartLine flow3 = null, ChartLine flow4 = null)
        {
            // A new list replaces any earlier one, whatever the type.
            this._chartRecordPercentageList = new System.Collections.ObjectModel.ObservableCollection<ChartLine>();
            this._chartRecordPercentageList.Add(detectorLevel);
            // The list and the fields share the same ChartLine instances.
            _detectorLevel = detectorLevel;
            // Fire keeps the detector and fire lines and Flow1 the detector and flow1 lines; both
            // ignore flow2 to flow4. Live keeps only the detector line; the second line is dropped.
            if (_tracesType == TelrovexChartRecord.SampleType.Fire)
            {
                this._chartRecordPercentageList.Add(fireOrFlow);
                _fire1 = fireOrFlow;

            }
            else if (_tracesType == TelrovexChartRecord.SampleType.Flow1)
            {
                this._chartRecordPercentageList.Add(fireOrFlow);
                _flow = fireOrFlow;

            }
            else if (_tracesType == HSSD2ChartRecord.SampleType.Flow4)
            {
                this._chartRecordPercentageList.Add(fireOrFlow);
                _flow = fireOrFlow;

                // Omitted flow2 to flow4 are added to the list as null entries.
                this._chartRecordPercentageList.Add(flow2);
                _flow2 = flow2;

                this._chartRecordPercentageList.Add(flow3);
                _flow3 = flow3;

                this._chartRecordPercentageList.Add(flow4);
                _flow4 = flow4;

            }
        }

        /// <summary>
        /// Creates chart live samples arrays
        /// </summary>
        /// <param name="detectorLevel">Detector level as a ChartLine</param>
        /// <param name="fire">Fire values as a ChartLine</param>
        /// <param name="flow">Flow1 values as a ChartLine</param>
        /// <param name="flow2">Flow2 values as a ChartLine</param>
        /// <param name="flow3">Flow3 values as a ChartLine</param>
        /// <param name="flow4">Flow4 values as a ChartLine</param>
        private void CreatesChartLinesLists(ChartLine detectorLevel, ChartLine fire, ChartLine flow, ChartLine flow2, ChartLine flow3, ChartLine flow4)
        {
            this._chartRecordPercentageList = new System.Collections.ObjectModel.ObservableCollection<ChartLine>();

            // List order is detector level, fire, flow1, flow2, flow3, flow4; the list index
            // follows this order.
            this._chartRecordPercentageList.Add(detectorLevel);
            _detectorLevel = detectorLevel;
            this._chartRecordPercentageList.Add(fire);
            _fire1 = fire;
            this._chartRecordPercentageList.Add(flow);
            _flow = flow;
            this._chartRecordPercentageList.Add(flow2);
            _flow2 = flow2;
            this._chartRecordPercentageList.Add(flow3);
            _flow3 = flow3;
            this._chartRecordPercentageList.Add(flow4);
            _flow4 = flow4;

        }
        #endregion
    }
}
