/*
 * Base for the event messages shared by the Telrovex and Multisense models: a time stamp, a device
 * address and three auxiliary bytes, each exposed through SetProperty.
 */
using System;
using System.Xml.Serialization;
using RemoteModel.Helpers;

namespace RemoteModel.Model
{
    /// <summary>
    /// These attributes let XmlSerializer write and read either subtype wherever a member is typed
    /// as EventMsg, such as the items of an event log.
    /// </summary>
    [XmlInclude(typeof(TelrovexEventMsg))]
    [XmlInclude(typeof(MultisenseEventMsg))]
    [Serializable]
    public abstract class EventMsg : BindableBase
    {
        private DateTime _eventDateTime;
        public DateTime EventDateTime
        {
            get { return _eventDateTime; }
            set { SetProperty(ref _eventDateTime, value); }
        }

        private byte _address;
        public byte Address
        {
            get { return _address; }
            set { SetProperty(ref _address, value); }
        }

        private byte _aux1;
        public byte Aux1
        {
            get { return _aux1; }
            set { SetProperty(ref _aux1, value); }
        }

        private byte _aux2;
        public byte Aux2
        {
            get { return _aux2; }
            set { SetProperty(ref _aux2, value); }
        }

        private byte _aux3;
        public byte Aux3
        {
            get { return _aux3; }
            set { SetProperty(ref _aux3, value); }
        }

        /// <summary>
        /// Sets the backing fields directly, so no SetProperty call happens during construction.
        /// </summary>
        public EventMsg(byte address, byte aux1, byte aux2, byte aux3, DateTime eventDateTime)
        {
            _address = address;
            _aux1 = aux1;
            _aux2 = aux2;
            _aux3 = aux3;
            _eventDateTime = eventDateTime;
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to rebuild instances.
        /// </summary>
        public EventMsg()
        {
        }
    }
}
