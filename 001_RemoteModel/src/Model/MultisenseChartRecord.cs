using RemoteModel.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace RemoteModel.Model
{
    /// <summary>
    /// Chart Record data for Multisense unit
    /// </summary>
    [System.Serializable]
    public class MultisenseChartRecord : ChartRecord
    {
        #region Private fields
        /// <summary>
        /// Fire 2 Y axis values
        /// </summary>
        private ChartLine _fire2;

        /// <summary>
        /// PreAlarm Y axis values
        /// </summary>
        private ChartLine _preAlarm;

        /// <summary>
        /// Aux Y axis values
        /// </summary>
        private ChartLine _aux;

        /// <summary>
        /// Temperature Y axis values
        /// </summary>
        private ChartLine _temperature;

        /// <summary>
        /// List of all flow charts
        /// </summary>
        protected System.Collections.ObjectModel.ObservableCollection<ChartLine> _chartRecordFlowList;

        /// <summary>
        /// List of all temperature charts
        /// </summary>
        protected System.Collections.ObjectModel.ObservableCollection<ChartLine> _chartRecordTemperatureList;
        #endregion

        /// <summary>
        /// Fire 2 Y axis values
        /// </summary>
        public ChartLine Fire2
        {
            // Replacing this line does not update the chart lists, which keep the old instance.
            get { return _fire2; }
            set { SetProperty(ref _fire2, value); }
        }

        /// <summary>
        /// PreAlarm Y axis values
        /// </summary>
        public ChartLine PreAlarm
        {
            get { return _preAlarm; }
            set { SetProperty(ref _preAlarm, value); }
        }

        /// <summary>
        /// Aux Y axis values
        /// </summary>
        public ChartLine Aux
        {
            get { return _aux; }
            set { SetProperty(ref _aux, value); }
        }

        /// <summary>
        /// Temperature Y axis values
        /// </summary>
        public ChartLine Temperature
        {
            get { return _temperature; }
            set { SetProperty(ref _temperature, value); }
        }

        /// <summary>
        /// List of all flow charts
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ChartLine> ChartRecordFlowList
        {
            // Holds only the flow line, kept apart from the percentage list.
            get { return _chartRecordFlowList; }
            set { SetProperty(ref _chartRecordFlowList, value); }
        }

        /// <summary>
        /// List of all temperature charts
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ChartLine> ChartRecordTemperatureList
        {
            // Holds only the temperature line.
            get { return _chartRecordTemperatureList; }
            set { SetProperty(ref _chartRecordTemperatureList, value); }
        }


        /// <summary>
        /// Initialize a MultisenseChartRecord
        /// </summary>
        public MultisenseChartRecord()
            : base()
        {
        }

        /// <summary>
        /// Initialize a new instance of the MultisenseChartRecord
        /// </summary>
        /// <param name="detectorLevel">Dector level values</param>
        /// <param name="fire">Fire values</param>
        /// <param name="flow">Flow values</param>
        /// <param name="fire2">Fire 2 values</param>
        /// <param name="preAlarm">PreAlarm values</param>
        /// <param name="aux">Aux values</param>
        /// <param name="temperature">temperature values</param>
        public MultisenseChartRecord(ChartLine detectorLevel, ChartLine fire, ChartLine flow, ChartLine fire2, ChartLine preAlarm, ChartLine aux, ChartLine temperature)
            : base()
        {
            // There is no trace type here; all seven lines are stored. Counts and times come from
            // the detector level line only.
            CreatesChartLinesLists(detectorLevel, fire, flow, fire2, preAlarm, aux, temperature);
            if (detectorLevel.Count > 0)
            {
                AreSamples = true;
                // Taken by position, so detectorLevel must be in time order.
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
        /// <param name="fire2">Fire2 value</param>
        /// <param name="preAlarm">preAlarm value</param>
        /// <param name="aux">aux value</param>
        /// <param name="temperature">temperature value</param>
        /// <param name="time">Sample time</param>
        public void AddChartSample(double detectorLevel, double fire, double flow, double fire2, double preAlarm, double aux, double temperature, DateTime time)
        {
            try
            {
                // AreSamples is set first, so it stays true even if an add fails.
                AreSamples = true;
                // Add order differs from the parameter order. A null line stops it there: earlier
                // lines keep the new sample, later ones do not, and the counts stay unchanged.
                this._detectorLevel.Add(new ChartSample(time, detectorLevel));
                this._fire1.Add(new ChartSample(time, fire));
                this._fire2.Add(new ChartSample(time, fire2));
                this._flow.Add(new ChartSample(time, flow));
                this._preAlarm.Add(new ChartSample(time, preAlarm));
                this._temperature.Add(new ChartSample(time, temperature));
                this._aux.Add(new ChartSample(time, aux));
                _oldestSample = _detectorLevel[0].X;
                _newestSample = _detectorLevel[(_detectorLevel.Count) - 1].X;
                _numberOfSamples = _detectorLevel.Count;

            }
            catch (Exception ex)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, ToString(), "AddChartSample", "Excpetion adding new sample in multisense chart record. Exception message: " + ex.Message);

                // Do nothing
            }
        }

        /// <summary>
        /// Add a collection of new samples to the chart lines
        /// </summary>
        /// <param name="newSamples">the new samples of each ChartLine</param>
        public void AddChartSamples(List<ChartLine> newSamples)
        {
            try
            {
                AreSamples = true;
                // Index map: 0 detector level, 1 fire, 2 flow, 3 fire2, 4 preAlarm, 5 aux, 6
                // temperature, which differs from the order of ChartRecordPercentageList. Samples
                // are shared with the given lines, not copied. Fewer than seven entries throws
                // after the earlier lines were extended, and the error is only logged.
                this._detectorLevel.Add(newSamples[0]);
                this._fire1.Add(newSamples[1]);
                this._flow.Add(newSamples[2]);
                this._fire2.Add(newSamples[3]);
                this._preAlarm.Add(newSamples[4]);
                this._aux.Add(newSamples[5]);
                this._temperature.Add(newSamples[6]);
                // Times and count come from the detector level line only, so each entry should
                // cover the same times as newSamples[0].
                _oldestSample = _detectorLevel[0].X;
                _newestSample = _detectorLevel[(_detectorLevel.Count) - 1].X;
                _numberOfSamples = _detectorLevel.Count;

            }
            catch (Exception ex)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, ToString(), "AddChartSample", "Excpetion adding new sample in multisense chart record. Exception message: " + ex.Message);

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
                // A null line stops the clearing there. Once all lines are empty, AreSamples,
                // NumberOfSamples and the sample times are reset as for a record built empty.
                this._detectorLevel.Clear();
                this._fire1.Clear();
                this._fire2.Clear();
                this._flow.Clear();
                this._preAlarm.Clear();
                this._aux.Clear();
                this._temperature.Clear();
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
        /// Creates the right ChartLines with the current record's values
        /// </summary>
        /// <param name="detectorLevel">New detector level values and timestamps</param>
        /// <param name="fire">New fire values and timestamps</param>
        /// <param name="flow">New flow values and timestamps</param>
        /// <param name="fire2">New fire2 values and timestamps</param>
        /// <param name="preAlarm">New preAlarm values and timestamps</param>
        /// <param name="aux">New aux values and timestamps</param>
        /// <param name="temperature">New temperature values and timestamps</param>
        private void CreatesChartLinesLists(ChartLine detectorLevel, ChartLine fire, ChartLine flow, ChartLine fire2, ChartLine preAlarm, ChartLine aux, ChartLine temperature)
        {
            // Lines are split into three lists: detector level, fire, fire2, preAlarm and aux in
            // the percentage list; flow and temperature each in a list of their own. Each list is
            // new and shares its ChartLine instances with the fields.
            this._chartRecordPercentageList = new System.Collections.ObjectModel.ObservableCollection<ChartLine>();

            this._chartRecordPercentageList.Add(detectorLevel);
            _detectorLevel = detectorLevel;
            this._chartRecordPercentageList.Add(fire);
            _fire1 = fire;
            this._chartRecordPercentageList.Add(fire2);
            _fire2 = fire2;
            this._chartRecordPercentageList.Add(preAlarm);
            _preAlarm = preAlarm;
            this._chartRecordPercentageList.Add(aux);
            _aux = aux;
            this._chartRecordFlowList = new System.Collections.ObjectModel.ObservableCollection<ChartLine>();
            this._chartRecordFlowList.Add(flow);
            _flow = flow;
            this._chartRecordTemperatureList = new System.Collections.ObjectModel.ObservableCollection<ChartLine>();
            this._chartRecordTemperatureList.Add(temperature);
            _temperature = temperature;
        }
    }
}
