/*
 * Lets the user pick how a device's chart record is read. Each command starts its core call
 * through Read. Once the core accepts the call, Read opens the chart record window for the
 * device's address and closes this chooser with DoOK; a refused call is reported and the chooser
 * stays open. Reading by dates, by sample count or graphically is offered only for a
 * MultisenseDetector. Reading everything and live reading are offered for any device. Every
 * command needs the core to be idle.
 */
using System;
using Microsoft.Practices.Prism.Commands;
using RemoteModel.Core;
using RemoteModel.Model;
using RemoteSW.Languages;

namespace RemoteSW.ViewModels
{
    /// <summary>
    /// Backs the chart mode chooser: it starts reading the chart record (whole, between two dates,
    /// the last samples, the graphical record whole or between two dates) or the live chart, then
    /// opens the chart record window, which follows the read, and closes. Only a Multisense
    /// detector reads by dates, by count or graphically.
    /// </summary>
    public class SelectedChartModeViewModel : CoreJobViewModel
    {
        private Device _device;
        /// <summary>
        /// The range starts at midnight today and ends at the moment the view model was built. The
        /// commands read StartDate, EndDate and NumberSamples when they run, not when they are
        /// built.
        /// </summary>
        private DateTime _startDate = DateTime.Today;
        private DateTime _endDate = DateTime.Now;
        private int _numberSamples = 100;

        #region Properties
        public DateTime StartDate
        {
            get { return _startDate; }
            set { SetProperty(ref _startDate, value); }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
            set { SetProperty(ref _endDate, value); }
        }

        public int NumberSamples
        {
            get { return _numberSamples; }
            set { SetProperty(ref _numberSamples, value); }
        }

        public DelegateCommand ReadAllCommand { get; private set; }
        public DelegateCommand ReadDatesCommand { get; private set; }
        public DelegateCommand ReadLastCommand { get; private set; }
        public DelegateCommand ReadGraphicalCommand { get; private set; }
        public DelegateCommand ReadGraphicalDatesCommand { get; private set; }
        public DelegateCommand LiveCommand { get; private set; }
        #endregion

        public SelectedChartModeViewModel(ICore core, Device device, ITranslator translator)
            : base(core, translator)
        {
            _device = device;
            // A device's type stays the same for the life of this view model, so only the idle
            // part of this test can switch these commands on and off, and OnCoreStateChanged
            // queries them again.
            Func<bool> isMultisenseIdle = () => IsIdle() && _device is MultisenseDetector;
            ReadAllCommand = new DelegateCommand(() => Read(() => _core.StartReadChartRecord(_device)), IsIdle);
            ReadDatesCommand = new DelegateCommand(() => Read(() => _core.StartReadChartRecord(_device, StartDate, EndDate)), isMultisenseIdle);
            ReadLastCommand = new DelegateCommand(() => Read(() => _core.StartReadChartRecord(_device, NumberSamples)), isMultisenseIdle);
            ReadGraphicalCommand = new DelegateCommand(() => Read(() => _core.StartReadGraphicalChartRecord(_device)), isMultisenseIdle);
            ReadGraphicalDatesCommand = new DelegateCommand(() => Read(() => _core.StartReadGraphicalChartRecord(_device, StartDate, EndDate)), isMultisenseIdle);
            LiveCommand = new DelegateCommand(() => Read(() => _core.StartReadChartRecordLive(_device, true)), IsIdle);
        }

        private bool IsIdle()
        {
            return _core.CurrentState == MainState.Idle;
        }

        private void Read(Action start)
        {
            // The chart record window opens only after the core took the call, so it is not opened
            // for a read that never started.
            if (TryStart(start))
            {
                OnWindowAction(new WindowActionEventArgs(WindowAction.Open, RemoteWindowType.ChartRecord, false, _device.Address));
                DoOK();
            }
        }

        protected override void OnCoreStateChanged()
        {
            // This runs on each change of the core's state or user request, so every button
            // follows whether the core is idle.
            ReadAllCommand.RaiseCanExecuteChanged();
            ReadDatesCommand.RaiseCanExecuteChanged();
            ReadLastCommand.RaiseCanExecuteChanged();
            ReadGraphicalCommand.RaiseCanExecuteChanged();
            ReadGraphicalDatesCommand.RaiseCanExecuteChanged();
            LiveCommand.RaiseCanExecuteChanged();
        }
    }
}
