/*
 * Adds a single numeric Telrovex access code to DevicePasswords, with typed copy and comparison.
 * XmlIgnore keeps XmlSerializer from writing the code.
 */
using System;
using System.Xml.Serialization;

namespace RemoteModel.Model
{
    /// <summary>
    /// Telrovex access settings, holding a single numeric access code.
    /// </summary>
    [Serializable]
    public class DevicePasswordsTelrovex : DevicePasswords, IEquatable<DevicePasswordsTelrovex>
    {
        private int _accessCode;

        [XmlIgnore]
        public int AccessCode
        {
            get { return _accessCode; }
            set
            {
                SetProperty(ref _accessCode, value);
            }
        }

        public DevicePasswordsTelrovex() : base()
        {

        }

        public override object Clone()
        {
            // Inside the object initializer the right-hand AccessCode is read from this instance,
            // so the copy takes the current code.
            return new DevicePasswordsTelrovex
            {
                AccessCode = AccessCode
            };
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DevicePasswordsTelrovex);
        }

        /// <summary>
        /// A DevicePasswords of any other subclass casts to null, so it gives false.
        /// </summary>
        public override bool Equals(DevicePasswords other)
        {
            return Equals(other as DevicePasswordsTelrovex);
        }

        /// <summary>
        /// Null, another runtime type or a different code gives false.
        /// </summary>
        public bool Equals(DevicePasswordsTelrovex other)
        {
            if (other != null &&
                other.GetType() == this.GetType() &&
                other.AccessCode == this.AccessCode)
                return true;

            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
