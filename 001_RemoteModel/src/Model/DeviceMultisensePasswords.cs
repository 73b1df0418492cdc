/*
 * Adds three string access codes to the shared DevicePasswords data. All three carry XmlIgnore, so
 * XmlSerializer neither writes nor restores them. Clone gives the copy its own string instances
 * through string.Copy. Equals, reached from Equals(object) and the overridden
 * Equals(DevicePasswords), compares the three codes after an exact runtime type check.
 */
using System;
using System.Xml.Serialization;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceMultisensePasswords : DevicePasswords, IEquatable<DeviceMultisensePasswords>
    {
        private string _accessCode2;
        private string _accessCode3;
        private string _accessCode4;

        [XmlIgnore]
        public string AccessCode2
        {
            get { return _accessCode2; }
            set
            {
                SetProperty(ref _accessCode2, value);
            }
        }

        [XmlIgnore]
        public string AccessCode3
        {
            get { return _accessCode3; }
            set
            {
                SetProperty(ref _accessCode3, value);
            }
        }

        [XmlIgnore]
        public string AccessCode4
        {
            get { return _accessCode4; }
            set
            {
                SetProperty(ref _accessCode4, value);
            }
        }

        public DeviceMultisensePasswords() : base()
        {

        }

        public override object Clone()
        {
            var copy = new DeviceMultisensePasswords();

            // A null code stays null in the copy, so the copy equals the original.
            if (this.AccessCode2 != null)
                copy.AccessCode2 = string.Copy(this.AccessCode2);
            else
                copy.AccessCode2 = null;

            if (this.AccessCode3 != null)
                copy.AccessCode3 = string.Copy(this.AccessCode3);
            else
                copy.AccessCode3 = null;

            if (this.AccessCode4 != null)
                copy.AccessCode4 = string.Copy(this.AccessCode4);
            else
                copy.AccessCode4 = null;

            return copy;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceMultisensePasswords);
        }

        /// <summary>
        /// Another DevicePasswords subclass casts to null and gives false.
        /// </summary>
        public override bool Equals(DevicePasswords other)
        {
            return Equals(other as DeviceMultisensePasswords);
        }

        public bool Equals(DeviceMultisensePasswords other)
        {
            // string.Compare uses a culture-sensitive comparison and treats two nulls as equal,
            // while null against an empty string is not equal. A missing code and an empty code
            // therefore count as different.
            if (other != null &&
                other.GetType() == this.GetType() &&
                string.Compare(this.AccessCode2, other.AccessCode2) == 0 &&
                string.Compare(this.AccessCode3, other.AccessCode3) == 0 &&
                string.Compare(this.AccessCode4, other.AccessCode4) == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Takes the hash from the base class, not from the codes.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
