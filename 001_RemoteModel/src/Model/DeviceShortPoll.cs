/*
 * Holds three bytes read from a device (status, faults and bargraph) as a bindable value object.
 * Each setter goes through SetProperty. Clone copies the three bytes, and Equals and GetHashCode
 * compare them, so instances of the same runtime type holding the same bytes count as equal.
 */
using System;
using RemoteModel.Helpers;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceShortPoll : BindableBase, ICloneable, IEquatable<DeviceShortPoll>
    {
        private byte _status;
        private byte _faults;
        private byte _bargraph;

        public byte Status
        {
            get
            {
                return _status;
            }
            set
            {
                SetProperty(ref _status, value);
            }
        }

        public byte Faults
        {
            get
            {
                return _faults;
            }
            set
            {
                SetProperty(ref _faults, value);
            }
        }

        public byte Bargraph
        {
            get
            {
                return _bargraph;
            }
            set
            {
                SetProperty(ref _bargraph, value);
            }
        }

        public object Clone()
        {
#pragma warning disable 618
          return new DeviceShortPoll { Status = Status, Bargraph = Bargraph, Faults =  Faults };
#pragma warning restore 618
        }

        public bool Equals(DeviceShortPoll other)
        {
            // The runtime types must match exactly, so a subclass instance never equals a plain
            // DeviceShortPoll, even with the same bytes.
            if (other != null
             && other.GetType() == GetType()
             && other.Status == Status
             && other.Bargraph == Bargraph
             && other.Faults == Faults)
            {
                return true;
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceShortPoll);
        }

        public override int GetHashCode()
        {
            // Hashes an anonymous object built from the same three values Equals compares, so
            // equal instances give equal hash codes.
            return new { Status, Bargraph, Faults }.GetHashCode();
        }
    }
}
