/*
 * Lets the user pick how a device's event log is read: all of it, the events between StartDate and
 * EndDate, or the last NumberEvents events. Each command starts its core call through Read. Read
 * opens the event log window for the device's address and closes this chooser with DoOK, but only
 * once the core has accepted the call. A refused call is reported by TryStart and the chooser
 * stays open. All three commands need the core to be idle.
 */
using System;
using Microsoft.Practices.Prism.Commands;
using RemoteModel.Core;
using RemoteModel.Model;
using RemoteSW.Languages;

namespace RemoteSW.ViewModels
{
    /// <summary>
    /// Backs the event log mode chooser: it starts reading the whole log, the events between two
    /// dates or the last events, then opens the event log window, which follows the read, and closes.
    /// </summary>
    public class SelectedEventLogModeViewModel : CoreJobViewModel
    {
        private Device _device;
        /// <summary>
        /// The defaults run from midnight today to construction time, with 100 events. The values
        /// are read when a command runs.
        /// </summary>
        private DateTime _startDate = DateTime.Today;
        private DateTime _endDate = DateTime.Now;
        private int _numberEvents = 100;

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

        public int NumberEvents
        {
            get { return _numberEvents; }
            set { SetProperty(ref _numberEvents, value); }
        }

        public DelegateCommand ReadAllCommand { get; private set; }
        public DelegateCommand ReadDatesCommand { get; private set; }
        public DelegateCommand ReadLastCommand { get; private set; }
        #endregion

        public SelectedEventLogModeViewModel(ICore core, Device device, ITranslator translator)
            : base(core, translator)
        {
            _device = device;
            ReadAllCommand = new DelegateCommand(() => Read(() => _core.StartReadEventLog(_device)), IsIdle);
            ReadDatesCommand = new DelegateCommand(() => Read(() => _core.StartReadEventLog(_device, StartDate, EndDate)), IsIdle);
            ReadLastCommand = new DelegateCommand(() => Read(() => _core.StartReadEventLog(_device, NumberEvents)), IsIdle);
        }

        private bool IsIdle()
        {
            return _core.CurrentState == MainState.Idle;
        }

        private void Read(Action start)
        {
            if (TryStart(start))
            {
                OnWindowAction(new WindowActionEventArgs(WindowAction.Open, RemoteWindowType.EventLog, false, _device.Address));
                DoOK();
            }
        }

        protected override void OnCoreStateChanged()
        {
            // This runs on each change of the core's state or user request, so the buttons follow
            // whether the core is idle.
            ReadAllCommand.RaiseCanExecuteChanged();
            ReadDatesCommand.RaiseCanExecuteChanged();
            ReadLastCommand.RaiseCanExecuteChanged();
        }
    }
}
