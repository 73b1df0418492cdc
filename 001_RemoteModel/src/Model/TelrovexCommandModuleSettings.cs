using System;

namespace RemoteModel.Model
{

    /// <summary>
    /// Telrovex command module settings: common parts plus relays, front panel and power, copied by
    /// Clone and compared part by part.
    /// </summary>
    [Serializable]
    public class TelrovexCommandModuleSettings : CommandModuleSettings, IEquatable<TelrovexCommandModuleSettings>
    {
        #region Custom settings

        /// <summary>
        /// Параметры реле.
        /// </summary>
        private DeviceRelays _relays;

        /// <summary>
        /// Параметры фронтальной панели.
        /// </summary>
        private DeviceFrontPanel _devFrontPanel;

        /// <summary>
        /// Параметры электропитания.
        /// </summary>
        private DevicePower _devPower;

        public DeviceRelays Relays
        {
            get { return _relays; }
            set { SetProperty(ref _relays, value, "Relays"); }
        }

        public DeviceFrontPanel DevFrontPanel
        {
            get
            {
                return _devFrontPanel;
            }

            set
            {
                SetProperty(ref _devFrontPanel, value, "DevFrontPanel");
            }
        }

        public DevicePower DevPower
        {
            get
            {
                return _devPower;
            }

            set
            {
                SetProperty(ref _devPower, value, "DevPower");
            }
        }
        #endregion

        public TelrovexCommandModuleSettings()
            : base()
        {
            // Common parts get Telrovex-specific types, which Clone and Equals cast back to.
            // DevTime and DevMatrixScan are left as the base sets them.
            DevInfo       = new DeviceInfoTelrovex();
            DevActions    = new DeviceActionsTelrovex();
            DevBusSetup   = new DeviceBusSetupTelrovex();
            DevPasswords  = new DevicePasswordsTelrovex();
            Relays        = new DeviceRelays();
            DevFrontPanel = new DeviceFrontPanel();
            DevPower      = new DevicePower();
        }

        public override object Clone()
        {
            // The initializer runs after the constructor, so its fresh defaults are replaced by
            // copies. Every part must be non-null here, and the casts to the Telrovex types fail
            // if a part holds another type.
            return new TelrovexCommandModuleSettings()
            {
                DevInfo       = (DeviceInfoTelrovex)this.DevInfo.Clone(),
                DevActions    = (DeviceActionsTelrovex)this.DevActions.Clone(),
                DevTime       = (DeviceTime)this.DevTime.Clone(),
                DevMatrixScan = (DeviceMatrixScan)this.DevMatrixScan.Clone(),
                DevPasswords  = (DevicePasswordsTelrovex)this.DevPasswords.Clone(),
                Relays        = (DeviceRelays)this.Relays.Clone(),
                DevPower      = (DevicePower)this.DevPower.Clone(),
                DevFrontPanel = (DeviceFrontPanel)this.DevFrontPanel.Clone(),
                DevBusSetup   = (DeviceBusSetup)this.DevBusSetup.Clone(),
            };
        }

        public bool Equals(TelrovexCommandModuleSettings other)
        {
            // Null or any other runtime type, including a subclass, gives false before any part is
            // compared. The casts throw if a common part holds a non-Telrovex type.
            if (other != null && other.GetType() == this.GetType() && // нельзя просто (этот) == (тот), тк в одинаковые настройки будут записаны разные типы общих настроек
                other.DevInfo.Equals((DeviceInfoTelrovex)this.DevInfo) &&
                other.DevActions.Equals((DeviceActionsTelrovex)this.DevActions) &&
                other.DevTime.Equals(this.DevTime) &&
                other.DevMatrixScan.Equals(this.DevMatrixScan) &&
                other.DevPasswords.Equals((DevicePasswordsTelrovex)this.DevPasswords) &&
                other.Relays.Equals(this.Relays) &&
                other.DevPower.Equals(this.DevPower) &&
                other.DevFrontPanel.Equals(this.DevFrontPanel) &&
                other.DevBusSetup.Equals(this.DevBusSetup))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Routed to the typed overload, so any other settings type compares unequal.
        /// </summary>
        public override bool Equals(CommandModuleSettings other)
        {
            return this.Equals(other as TelrovexCommandModuleSettings);
        }

        public override bool Equals(DeviceSettings other)
        {
            return this.Equals(other as TelrovexCommandModuleSettings);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as TelrovexCommandModuleSettings);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
