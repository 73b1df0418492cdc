using RemoteModel.Helpers;
using System;
using System.Xml.Serialization;

namespace RemoteModel.Model
{
    /// <summary>
    /// Chart Record data for Telrovex unit
    /// </summary>
    [System.Serializable]
    public class TelrovexChartRecord : ChartRecord
    {
        /// <summary>
        /// Enum of the possible sample type in Telrovex chart record
        /// </summary>
        public enum SampleType
        {
            Flow1 = 0,
            Flow4 = 1,
            Fire = 2,
            Live = 3
        };

        #region Protected fields

        /// <summary>
        /// The type of the sample
        /// </summary>
        protected SampleType _tracesType;

        #endregion

        #region Public properties

        public SampleType TracesType
        {
            get { return _tracesType; }
            set { _tracesType = value; }
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Initialize a TelrovexChartRecord
        /// </summary>
        public TelrovexChartRecord()
            : base()
        {
        }

        /// <summary>
        /// Initialize a new instance of the TelrovexChartRecord
        /// </summary>
        /// <param name="type">The type of the sample</param>
        /// <param name="detectorLevel">Detector level Y axis values</param>
        /// <param name="flowOrFire">If type is Fire then the Fire Y axis values, else flow values</param>
        public TelrovexChartRecord(SampleType type, ChartLine detectorLevel, ChartLine flowOrFire)
        {
            // The type must be set first, because CreatesChartLinesLists uses it to decide which
            // field gets the second line.
            this._tracesType = type;
            this.CreatesChartLinesLists(detectorLevel, flowOrFire);
            // Counts and times are written to the backing fields, bypassing the property setters;
            // only AreSamples goes through one. Oldest and newest are taken by position, so the
            // line must be in time order.
            if(detectorLevel.Count > 0)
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
        /// Initialize a new instance of the TelrovexChartRecord
        /// </summary>
        /// <param name="detectorLevel">Dector level values</param>
        /// <param name="fire">Second line values</param>
        /// <param name="flow">Third line values</param>
        public TelrovexChartRecord(ChartLine detectorLevel, ChartLine fire, ChartLine flow)
        {
            // Live records always carry all three lines.
            this._tracesType = SampleType.Live;
            this.CreatesChartLinesLists(detectorLevel, fire, flow);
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
        /// Adds a sample to chart record
        /// </summary>
        /// <param name="detectorLevel">Detector level</param>
        /// <param name="fire">Fire value</param>
        /// <param name="flow">Flow value</param>
        /// <param name="time">Sample time</param>
        public void AddChartSample(double detectorLevel, double fire, double flow, DateTime time)
        {
            try
            {
                // AreSamples is set before the adds, so it stays true even if one of them fails.
                AreSamples = true;
                // A line the record does not have is skipped.
                this._detectorLevel.Add(new ChartSample(time, detectorLevel));
                if (this._fire1 != null)
                    this._fire1.Add(new ChartSample(time, fire));
                if (this._flow != null)
                    this._flow.Add(new ChartSample(time, flow));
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
                foreach (ChartLine line in new[] { this._detectorLevel, this._fire1, this._flow })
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
        private void CreatesChartLinesLists(ChartLine detectorLevel, ChartLine fireOrFlow)
        {
            // A new list replaces any earlier one. The list and the fields share the same
            // ChartLine instances, so samples added through a field show in the list.
            this._chartRecordPercentageList = new System.Collections.ObjectModel.ObservableCollection<ChartLine>();
            this._chartRecordPercentageList.Add(detectorLevel);
            _detectorLevel = detectorLevel;
            this._chartRecordPercentageList.Add(fireOrFlow);
            // With Fire or Flow1 only one of _fire1 and _flow is set; for Flow4 or Live the second
            // line sits in the list with no field referring to it.
            if (_tracesType == SampleType.Fire)
            {
                _fire1 = fireOrFlow;

            }
            else if (_tracesType == SampleType.Flow1)
            {
                _flow = fireOrFlow;
            }
        }

        /// <summary>
        /// Creates chart live samples arrays
        /// </summary>
        /// <param name="detectorLevel">Detector level as a ChartLine</param>
        /// <param name="fire">Fire values as a ChartLine</param>
        /// <param name="flow">Flow values as a ChartLine</param>
        private void CreatesChartLinesLists(ChartLine detectorLevel, ChartLine fire, ChartLine flow)
        {
            this._chartRecordPercentageList = new System.Collections.ObjectModel.ObservableCollection<ChartLine>();

            this._chartRecordPercentageList.Add(detectorLevel);
            _detectorLevel = detectorLevel;
            this._chartRecordPercentageList.Add(fire);
            _fire1 = fire;
            this._chartRecordPercentageList.Add(flow);
            _flow = flow;
        }
        #endregion
    }
}
