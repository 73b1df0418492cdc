/*
 * Holds the auto power-save flag as the base of the power settings family. Clone and the typed
 * Equals are virtual so that subclasses override them. Equals requires the exact runtime type, so
 * a DevicePower and a DevicePowerTelrovex never compare equal.
 */
using RemoteModel.Helpers;
using System;
using System.Xml.Serialization;

namespace RemoteModel.Model
{
    /// <summary>
    /// XmlInclude lets XmlSerializer write and read a DevicePowerTelrovex held in a
    /// DevicePower-typed member. Without it, serializing such a value throws.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(DevicePowerTelrovex))]
    public class DevicePower : BindableBase, ICloneable, IEquatable<DevicePower>
    {
        private bool _autoPowerSave;

        public bool AutoPowerSave
        {
            get { return _autoPowerSave; }
            set { SetProperty(ref _autoPowerSave, value); }
        }

        public DevicePower()
        {

        }

        /// <summary>
        /// Virtual, so cloning through a DevicePower reference to a subclass produces that
        /// subclass.
        /// </summary>
        public virtual object Clone()
        {
            return new DevicePower
            {
                AutoPowerSave = AutoPowerSave
            };
        }

        public virtual bool Equals(DevicePower other)
        {
            if (other != null && other.GetType() == this.GetType())
                if (this.AutoPowerSave == other.AutoPowerSave)
                    return true;

            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DevicePower);
        }

        /// <summary>
        /// Hashing comes from the base class.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
