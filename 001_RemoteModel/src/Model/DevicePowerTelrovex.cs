/*
 * Extends DevicePower with mains and battery check values by overriding Clone and the virtual
 * Equals(DevicePower). Code working through a DevicePower reference therefore copies and compares
 * all five values. Equals(object) and Equals(DevicePower) cast and pass on to the typed Equals,
 * which checks the exact runtime type first.
 */
using System;

namespace RemoteModel.Model
{
    /// <summary>
    /// Telrovex power settings: mains and battery check values, each with its own flag, added to
    /// AutoPowerSave.
    /// </summary>
    [Serializable]
    public class DevicePowerTelrovex : DevicePower, IEquatable<DevicePowerTelrovex>
    {
        private byte _mainsCheck;
        private bool _isMainsCheck;
        private byte _batteryCheck;
        private bool _isBatteryCheck;

        public byte MainsCheck
        {
            get { return _mainsCheck; }
            set { SetProperty(ref _mainsCheck, value); }
        }

        public bool IsMainsCheck
        {
            get { return _isMainsCheck; }
            set { SetProperty(ref _isMainsCheck, value); }
        }

        public byte BatteryCheck
        {
            get { return _batteryCheck; }
            set { SetProperty(ref _batteryCheck, value); }
        }

        public bool IsBatteryCheck
        {
            get { return _isBatteryCheck; }
            set { SetProperty(ref _isBatteryCheck, value); }
        }

        public DevicePowerTelrovex() : base()
        {

        }

        /// <summary>
        /// AutoPowerSave belongs to the base class and is copied here explicitly, because this
        /// override does not call the base Clone.
        /// </summary>
        public override object Clone()
        {
            return new DevicePowerTelrovex
            {
                AutoPowerSave = AutoPowerSave,
                MainsCheck = this.MainsCheck,
                BatteryCheck = this.BatteryCheck,
                IsMainsCheck = this.IsMainsCheck,
                IsBatteryCheck = this.IsBatteryCheck
            };
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DevicePowerTelrovex);
        }

        /// <summary>
        /// A plain DevicePower casts to null here and gives false, which matches the base Equals
        /// rejecting a different runtime type.
        /// </summary>
        public override bool Equals(DevicePower other)
        {
            return Equals(other as DevicePowerTelrovex);
        }

        public bool Equals(DevicePowerTelrovex other)
        {
            // Each check flag is compared apart from its value, so two objects with the same
            // MainsCheck but different IsMainsCheck are unequal.
            if (other != null && other.GetType() == this.GetType())
                if (this.AutoPowerSave == other.AutoPowerSave &&
                    this.MainsCheck == other.MainsCheck &&
                    this.IsMainsCheck == other.IsMainsCheck &&
                    this.IsBatteryCheck == other.IsBatteryCheck &&
                    this.BatteryCheck == other.BatteryCheck)
                    return true;

            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
