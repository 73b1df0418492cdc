/*
 * Holds a device's event messages in an observable collection, with a start time and a flag
 * telling whether any event has been added. AddEventMsg and ClearList keep the flag in step with
 * the collection.
 */
using System;
using System.Collections.ObjectModel;
using RemoteModel.Helpers;

namespace RemoteModel.Model
{
    [Serializable]
    public class EventLog : BindableBase
    {
        /// <summary>
        /// Replaceable through its setter; the flag is not updated when the collection is swapped
        /// or edited directly.
        /// </summary>
        public ObservableCollection<EventMsg> EventsCollection { get; set; }

        private DateTime _startDateTime;
        public DateTime StartDateTime
        {
            get { return _startDateTime; }
            set { SetProperty(ref _startDateTime, value); }
        }

        private bool _areEvents;
        public bool AreEvents
        {
            get { return _areEvents; }
            set { SetProperty(ref _areEvents, value); }
        }

        public EventLog()
        {
            EventsCollection = new ObservableCollection<EventMsg>();
            _areEvents = false;
        }

        /// <summary>
        /// Clears the list.
        /// </summary>
        public void ClearList()
        {
            EventsCollection.Clear();
            // Writes the backing field rather than AreEvents, so SetProperty is not called for
            // this change.
            _areEvents = false;
        }

        /// <summary>
        /// Adds the event message.
        /// </summary>
        /// <param name="eventMsg">The event MSG.</param>
        public void AddEventMsg(EventMsg eventMsg)
        {
            EventsCollection.Add(eventMsg);
            // Same as in ClearList: the flag is set without going through SetProperty.
            _areEvents = true;
        }
    }
}
