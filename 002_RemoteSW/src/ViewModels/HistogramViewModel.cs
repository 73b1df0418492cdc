using System;
using System.Collections.Generic;
using System.Linq;
using RemoteModel.Core;
using RemoteModel.Model;
using RemoteSW.Languages;

namespace RemoteSW.ViewModels
{
    /// <summary>
    /// Backs the histogram window: while IsReading (set when the window is shown) it reads the
    /// detector's histogram and levels, again ReadInterval after each read, and shows them. The main
    /// window sets ICore.OperationInProgress back to false when this window closes.
    /// </summary>
    public class HistogramViewModel : CoreJobViewModel
    {
        /// <summary>
        /// Time from one read to the next, in milliseconds.
        /// </summary>
        private const int ReadInterval = 1000;

        private Detector _device;
        private ITimer _readTimer;
        private bool _isReading;

        #region Properties
        /// <summary>
        /// The histogram the last read put on the device.
        /// </summary>
        public Histogram Histogram
        {
            get { return _device.DevHistogram; }
        }

        /// <summary>
        /// One row per histogram class, with its fast and slow values.
        /// </summary>
        public List<object> Classes
        {
            get
            {
                Histogram histogram = _device.DevHistogram;
                return Enumerable.Range(0, Math.Min(histogram.FastHistogramClass.Length, histogram.SlowHistogramClass.Length))
                    .Select(i => (object)new { Class = i, Fast = histogram.FastHistogramClass[i], Slow = histogram.SlowHistogramClass[i] }).ToList();
            }
        }

        /// <summary>
        /// Turning it off stops after the read in progress; turning it on reads again.
        /// </summary>
        public bool IsReading
        {
            get { return _isReading; }
            set
            {
                if (SetProperty(ref _isReading, value))
                {
                    _readTimer.Stop();
                    if (value)
                        Read();
                }
            }
        }
        #endregion

        public HistogramViewModel(ICore core, Detector device, ITranslator translator)
            : base(core, translator)
        {
            _device = device;
            _readTimer = new DispatcherTimer(ReadInterval);
            _readTimer.Tick += ReadTimer_Tick;
        }

        public override void OnDispose()
        {
            _isReading = false;
            _readTimer.Stop();
            base.OnDispose();
        }

        #region Jobs
        private void Read()
        {
            if (!TryStart(() => _core.StartReadHistogram(_device)))
            {
                _isReading = false;
                OnPropertyChanged(() => IsReading);
            }
        }

        /// <summary>
        /// The next read waits while the core runs another job.
        /// </summary>
        private void ReadTimer_Tick(object sender, EventArgs e)
        {
            if (_core.CurrentState != MainState.Idle)
                return;
            _readTimer.Stop();
            if (_isReading)
                Read();
        }

        /// <summary>
        /// A read that fails stops the reading.
        /// </summary>
        protected override void OnOperationFinished(OperationFinishedEventArgs e)
        {
            if (e.Operation == MainState.ReadingHistogram && _isReading)
            {
                if (CheckFinished(e))
                    _readTimer.Start();
                else
                {
                    _isReading = false;
                    OnPropertyChanged(() => IsReading);
                }
                OnPropertyChanged(() => Histogram);
                OnPropertyChanged(() => Classes);
            }
        }
        #endregion
    }
}
