using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RemoteModel.Model;
using RemoteSW.Languages;

namespace RemoteSW.ViewModels
{
    /// <summary>
    /// Shows a device's event log. Multisense events are shown only for the filter types applied
    /// last; other events are always shown.
    /// </summary>
    public class EventLogViewModel : BaseViewModel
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

        public EventLogViewModel(Device device, ITranslator translator)
            : base(translator)
        {
            _device = device;
            Filters = new ObservableCollection<FilterItem>(Enum.GetValues(typeof(MultisenseFilterType)).Cast<MultisenseFilterType>()
                .Select(type => new FilterItem { Type = type, IsChecked = true }));
            ApplyFilters();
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
    }
}
