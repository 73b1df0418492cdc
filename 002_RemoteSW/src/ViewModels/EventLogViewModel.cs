using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Win32;
using RemoteModel.Core;
using RemoteModel.Model;
using RemoteSW.Languages;

namespace RemoteSW.ViewModels
{
    /// <summary>
    /// Shows a device's event log. Multisense events are shown only for the filter types applied
    /// last; other events are always shown. It reads the whole log again, cancels a read, erases the
    /// log, and saves it to or opens it from a file; an opened file's log takes the device's place.
    /// </summary>
    public class EventLogViewModel : CoreJobViewModel
    {
        /// <summary>
        /// One filter check box: the events of Type are shown when it is checked and applied.
        /// </summary>
        public class FilterItem
        {
            public MultisenseFilterType Type { get; set; }
            public bool IsChecked { get; set; }
        }

        private Device _device;
        private List<MultisenseFilterType> _appliedFilters;

        public ObservableCollection<FilterItem> Filters { get; private set; }

        /// <summary>
        /// The device's events that pass the applied filters, read anew on every get.
        /// </summary>
        public ObservableCollection<EventMsg> Events
        {
            get
            {
                return new ObservableCollection<EventMsg>(_device.DeviceEventLog.EventsCollection.Where(
                    msg => !(msg is MultisenseEventMsg) || _appliedFilters.Contains(((MultisenseEventMsg)msg).FilterType)));
            }
        }

        public DelegateCommand ReadCommand { get; private set; }
        public DelegateCommand CancelReadCommand { get; private set; }
        public DelegateCommand EraseCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand OpenCommand { get; private set; }

        public EventLogViewModel(ICore core, Device device, ITranslator translator)
            : base(core, translator)
        {
            _device = device;
            Filters = new ObservableCollection<FilterItem>(Enum.GetValues(typeof(MultisenseFilterType)).Cast<MultisenseFilterType>()
                .Select(type => new FilterItem { Type = type, IsChecked = true }));
            ApplyFilters();

            ReadCommand = new DelegateCommand(() => TryStart(() => _core.StartReadEventLog(_device)), IsIdle);
            CancelReadCommand = new DelegateCommand(() => TryStart(() => _core.CancelEventLogTransmision(_device)), () => _core.CurrentState == MainState.ReadingEventLog);
            EraseCommand = new DelegateCommand(() => TryStart(() => _core.StartEraseEventLog(_device)), IsIdle);
            SaveCommand = new DelegateCommand(Save, IsIdle);
            OpenCommand = new DelegateCommand(Open, IsIdle);
        }

        /// <summary>
        /// Filters can be applied while at least one is checked.
        /// </summary>
        public bool CanApplyFilters()
        {
            return Filters.Any(filter => filter.IsChecked);
        }

        public void ApplyFilters()
        {
            _appliedFilters = Filters.Where(filter => filter.IsChecked).Select(filter => filter.Type).ToList();
            OnPropertyChanged(() => Events);
        }

        #region Jobs
        private bool IsIdle()
        {
            return _core.CurrentState == MainState.Idle;
        }

        private void Save()
        {
            var dlg = new SaveFileDialog();
            dlg.Filter = "Event log (*.xml)|*.xml";
            if (dlg.ShowDialog() != true)
                return;
            try
            {
                new EventLogSerializer().Serialize(dlg.FileName, new SerializableEventLog(_device.DeviceEventLog, _device));
            }
            catch (Exception)
            {
                OnError(new ErrorMessageEventArgs(_translator["ERR_IO_XMLWRITEPERMISSIONS"]));
            }
        }

        /// <summary>
        /// A file that is neither an XML event log nor a legacy binary one is reported.
        /// </summary>
        private void Open()
        {
            var dlg = new OpenFileDialog();
            dlg.Filter = "Event log (*.xml)|*.xml|All files (*.*)|*.*";
            if (dlg.ShowDialog() != true)
                return;
            try
            {
                _device.DeviceEventLog = new EventLogSerializer().Deserialize(dlg.FileName).EventLog;
                OnPropertyChanged(() => Events);
            }
            catch (Exception)
            {
                OnError(new ErrorMessageEventArgs(_translator["ERR_SAVE_OPENFILE"]));
            }
        }

        protected override void OnCoreStateChanged()
        {
            ReadCommand.RaiseCanExecuteChanged();
            CancelReadCommand.RaiseCanExecuteChanged();
            EraseCommand.RaiseCanExecuteChanged();
            SaveCommand.RaiseCanExecuteChanged();
            OpenCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// A read (also a cancelled one) or an erase shows the device's log anew.
        /// </summary>
        protected override void OnOperationFinished(OperationFinishedEventArgs e)
        {
            if (e.Operation == MainState.ReadingEventLog || e.Operation == MainState.ErasingEventLog)
            {
                CheckFinished(e);
                OnPropertyChanged(() => Events);
            }
        }
        #endregion
    }
}
