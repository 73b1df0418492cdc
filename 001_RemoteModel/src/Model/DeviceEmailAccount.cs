/*
 * Holds one destination address with Alarm, Fault, Warning and Information flags, all hidden from
 * XML serialization. Clone copies each field into a new instance, and Equals compares the address
 * and the four flags.
 */
using System;
using System.Xml;
using RemoteModel.Helpers;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceEmailAccount : BindableBase, ICloneable, IEquatable<DeviceEmailAccount>
    {
        [System.Xml.Serialization.XmlIgnore]
        public string DestinationAddress { get { return _destinationAddress; } set { SetProperty(ref _destinationAddress, value); } }
        private string _destinationAddress;

        [System.Xml.Serialization.XmlIgnore]
        public bool Alarm { get { return _alarm; } set { SetProperty(ref _alarm, value); } }
        private bool _alarm;

        [System.Xml.Serialization.XmlIgnore]
        public bool Fault { get { return _fault; } set { SetProperty(ref _fault, value); } }
        private bool _fault;

        [System.Xml.Serialization.XmlIgnore]
        public bool Warning { get { return _warning; } set { SetProperty(ref _warning, value); } }
        private bool _warning;

        [System.Xml.Serialization.XmlIgnore]
        public bool Information { get { return _information; } set { SetProperty(ref _information, value); } }
        private bool _information;

        public object Clone()
        {
            var clone = new DeviceEmailAccount();
            // string.Copy gives the clone its own string instance; a null address stays null.
            clone.DestinationAddress = DestinationAddress == null ? null : string.Copy(DestinationAddress);
            clone.Alarm = this.Alarm;
            clone.Fault = this.Fault;
            clone.Information = this.Information;
            clone.Warning = this.Warning;

            return clone;
        }

        public bool Equals(DeviceEmailAccount other)
        {
            // Because of the exact-type check, a derived account type never equals a plain
            // DeviceEmailAccount.
            if (other != null && other.GetType() == GetType())
            {
                // string.Compare treats two nulls as equal and ranks null below any string, so a
                // null address and an empty one differ. The comparison uses the current culture.
                if (string.Compare(DestinationAddress, other.DestinationAddress) != 0)
                    return false;
                if (Alarm != other.Alarm
                    || Fault != other.Fault
                    || Warning != other.Warning
                    || Information != other.Information
                    )
                    return false;
                return true;
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceEmailAccount);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
