using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Win32;
using RemoteModel.Core;
using RemoteModel.Model;
using RemoteSW.Languages;

namespace RemoteSW.ViewModels
{
    /// <summary>
    /// Backs the chart record window: it shows the samples of the detector's chart record as the
    /// read the mode chooser started ends, cancels a read, erases the record, saves it to or opens
    /// it from a file, and runs the live chart, one sample every LiveInterval while IsLive.
    /// </summary>
    public class ChartRecordViewModel : CoreJobViewModel
    {
        /// <summary>
        /// Time from one live sample to the next read, in milliseconds.
        /// </summary>
        private const int LiveInterval = 1000;

        private Detector _device;
        private ChartRecord _chart;
        private ITimer _liveTimer;
        private bool _isLive;

        #region Properties
        /// <summary>
        /// The chart shown: the device's, or the one opened from a file.
        /// </summary>
        public ChartRecord Chart
        {
            get { return _chart; }
        }

        /// <summary>
        /// One row per detector level sample, with the flow and fire 1 samples of the same index.
        /// </summary>
        public List<object> Samples
        {
            get
            {
                if (_chart == null || _chart.DetectorLevel == null)
                    return null;
                return _chart.DetectorLevel.Select((sample, i) => (object)new { Time = sample.X, DetectorLevel = sample.Y, Flow = ValueAt(_chart.Flow, i), Fire1 = ValueAt(_chart.Fire1, i) }).ToList();
            }
        }

        /// <summary>
        /// Turning it on starts a new live chart; turning it off stops after the sample in progress.
        /// </summary>
        public bool IsLive
        {
            get { return _isLive; }
            set
            {
                if (SetProperty(ref _isLive, value))
                {
                    _liveTimer.Stop();
                    if (value && !TryStart(() => _core.StartReadChartRecordLive(_device, true)))
                        StopLive();
                    OnCoreStateChanged();
                }
            }
        }

        public DelegateCommand CancelReadCommand { get; private set; }
        public DelegateCommand EraseCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand OpenCommand { get; private set; }
        #endregion

        /// <summary>
        /// A live chart the mode chooser started is reading its first sample now, so the window
        /// starts live.
        /// </summary>
        public ChartRecordViewModel(ICore core, Detector device, ITranslator translator)
            : base(core, translator)
        {
            _device = device;
            _chart = device.Chart;
            _isLive = _core.CurrentState == MainState.ReadingChartLive;
            _liveTimer = new DispatcherTimer(LiveInterval);
            _liveTimer.Tick += LiveTimer_Tick;

            CancelReadCommand = new DelegateCommand(() => TryStart(() => _core.CancelChartRecordTransmision(_device)), () => _core.CurrentState == MainState.ReadingChartRecord);
            EraseCommand = new DelegateCommand(() => TryStart(() => _core.StartEraseChartRecord(_device)), CanUseRecord);
            SaveCommand = new DelegateCommand(Save, CanUseRecord);
            OpenCommand = new DelegateCommand(Open, CanUseRecord);
        }

        public override void OnDispose()
        {
            _isLive = false;
            _liveTimer.Stop();
            base.OnDispose();
        }

        #region Jobs
        private static double? ValueAt(ChartLine line, int index)
        {
            return line != null && index < line.Count ? line[index].Y : (double?)null;
        }

        private bool CanUseRecord()
        {
            return _core.CurrentState == MainState.Idle && !_isLive;
        }

        private void ShowChart(ChartRecord chart)
        {
            _chart = chart;
            OnPropertyChanged(() => Chart);
            OnPropertyChanged(() => Samples);
        }

        private void StopLive()
        {
            _isLive = false;
            OnPropertyChanged(() => IsLive);
        }

        private void Save()
        {
            var dlg = new SaveFileDialog();
            dlg.Filter = "Chart record (*.xml)|*.xml";
            if (dlg.ShowDialog() != true)
                return;
            try
            {
                new ChartRecordSerializer().Serialize(dlg.FileName, new SerializableChartRecord(_chart, _device));
            }
            catch (Exception)
            {
                OnError(new ErrorMessageEventArgs(_translator["ERR_IO_XMLWRITEPERMISSIONS"]));
            }
        }

        /// <summary>
        /// A file that is neither an XML chart record nor a legacy binary one is reported.
        /// </summary>
        private void Open()
        {
            var dlg = new OpenFileDialog();
            dlg.Filter = "Chart record (*.xml)|*.xml|All files (*.*)|*.*";
            if (dlg.ShowDialog() != true)
                return;
            try
            {
                ShowChart(new ChartRecordSerializer().Deserialize(dlg.FileName).Chart);
            }
            catch (Exception)
            {
                OnError(new ErrorMessageEventArgs(_translator["ERR_SAVE_OPENFILE"]));
            }
        }

        /// <summary>
        /// The next live sample waits while the core runs another job.
        /// </summary>
        private void LiveTimer_Tick(object sender, EventArgs e)
        {
            if (_core.CurrentState != MainState.Idle)
                return;
            _liveTimer.Stop();
            if (_isLive && !TryStart(() => _core.StartReadChartRecordLive(_device)))
                StopLive();
        }

        protected override void OnCoreStateChanged()
        {
            CancelReadCommand.RaiseCanExecuteChanged();
            EraseCommand.RaiseCanExecuteChanged();
            SaveCommand.RaiseCanExecuteChanged();
            OpenCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// A read, an erase or a live sample shows the device's chart anew; a live sample that
        /// fails stops the live chart.
        /// </summary>
        protected override void OnOperationFinished(OperationFinishedEventArgs e)
        {
            if (e.Operation == MainState.ReadingChartRecord || e.Operation == MainState.ErasingChartRecord)
            {
                CheckFinished(e);
                ShowChart(_device.Chart);
            }
            else if (e.Operation == MainState.ReadingChartLive && _isLive)
            {
                if (CheckFinished(e))
                    _liveTimer.Start();
                else
                    StopLive();
                ShowChart(_device.Chart);
            }
        }
        #endregion
    }
}
