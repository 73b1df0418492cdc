using System;
using System.Xml.Serialization;



namespace RemoteModel.Model
{
    /// <summary>
    /// Settings set for an Telrovex detector. It adds relay, front-panel and power groups to the
    /// detector groups, and every group takes part in Clone and Equals.
    /// </summary>
    [Serializable]
    public class TelrovexDetectorSettings : DetectorSettings, IEquatable<TelrovexDetectorSettings>
    {
        #region Properties

        //-----------------------------------------------------------
        //  Relays
        //-----------------------------------------------------------
        private DeviceRelays    _relays;
        public DeviceRelays     Relays
        {
            get { return _relays; }
            set { SetProperty(ref _relays, value); }
        }

        //-----------------------------------------------------------
        //  Front Panel Settings
        //-----------------------------------------------------------
        private DeviceFrontPanel    _devFrontPanel;
        public DeviceFrontPanel     DevFrontPanel
        {
            get { return _devFrontPanel; }
            set { SetProperty(ref _devFrontPanel, value); }
        }

        //-----------------------------------------------------------
        //  Power
        //-----------------------------------------------------------
        private DevicePower _devPower;
        public DevicePower DevPower
        {
            get { return _devPower; }
            set { SetProperty(ref _devPower, value); }
        }
        #endregion


        //-----------------------------------------------------------

        #region Constructor
        public TelrovexDetectorSettings()
            : base()
        {
            // Installs the Telrovex subtypes that Clone and Equals cast to. Replacing one of these
            // with another subtype makes those casts throw InvalidCastException. DevTime, DevFlow,
            // Diag and DevReference are not set here, yet Clone and Equals call into them, so they
            // must be non-null by then.
            DevInfo         = new DeviceInfoTelrovex();
            DevActions      = new DeviceActionsTelrovex();
            DevDayNight     = new DeviceDayNight();
            DevLevels       = new DeviceLevelsTelrovex();
            DevMiscellaneous= new DeviceMiscellaneousTelrovex();
            Relays          = new DeviceRelays();
            DevFrontPanel   = new DeviceFrontPanel();
            DevPower        = new DevicePower();
        }
        #endregion Constructor

        //-----------------------------------------------------------

        #region Clone

        /// <summary>
        /// Creates a deep copy of this object.
        /// </summary>
        /// <returns>The cloned object.</returns>
        public override object Clone()
        {
            TelrovexDetectorSettings res = new TelrovexDetectorSettings();

            // Each group is replaced by its own clone, so the copy gets its own group objects and
            // edits to it leave this instance unchanged. A group added to the class must also be
            // added here and in Equals.
            res.DevInfo =               (DeviceInfoTelrovex)DevInfo.Clone();
            res.DevActions =            (DeviceActionsTelrovex)DevActions.Clone();
            res.DevTime =               (DeviceTime)DevTime.Clone();
            // DevFlow must hold a DeviceFlowTelrovex here, or the cast throws.
            res.DevFlow =               (DeviceFlowTelrovex)DevFlow.Clone();
            res.Diag =                  (DeviceDiagnostics)Diag.Clone();
            res.Relays =                (DeviceRelays)Relays.Clone();
            res.DevDayNight =           (DeviceDayNight)DevDayNight.Clone();
            res.DevReference =          (DeviceReference)DevReference.Clone();
            res.DevMiscellaneous =      (DeviceMiscellaneous)DevMiscellaneous.Clone();
            res.DevPower =              (DevicePower)DevPower.Clone();
            res.DevFrontPanel =         (DeviceFrontPanel)DevFrontPanel.Clone();
            res.DevLevels =             (DeviceLevels)DevLevels.Clone();

            return res;
        }
        #endregion Clone

        //-----------------------------------------------------------
        #region Equals

        /// <summary>
        /// Equals method.  Compares each settings group in turn.
        /// If all of them match, the objects are equal and TRUE is returned.
        /// </summary>
        /// <param name="other">The other object to be compared</param>
        /// <returns>true if the object's are equal, otherwise false</returns>
        public bool Equals(TelrovexDetectorSettings other)
        {
            // Evaluation stops at the first group that differs. The type check makes an instance
            // of a derived class unequal even when all groups match. Each group's Equals is called
            // on other, so other's groups must be non-null. The casts require this instance's
            // groups to be the Telrovex subtypes.
            if (other != null
                    && (other.GetType() == this.GetType())
                    && other.DevInfo.Equals((DeviceInfoTelrovex)DevInfo)
                    && other.DevActions.Equals((DeviceActionsTelrovex)DevActions)
                    && other.DevTime.Equals(DevTime)
                    && other.DevFlow.Equals((DeviceFlowTelrovex)DevFlow)
                    && other.Diag.Equals(Diag)
                    && other.Relays.Equals(Relays)
                    && other.DevDayNight.Equals(DevDayNight)
                    && other.DevReference.Equals(DevReference)
                    && other.DevMiscellaneous.Equals(DevMiscellaneous)
                    && other.DevPower.Equals(DevPower)
                    && other.DevFrontPanel.Equals(DevFrontPanel)
                    && other.DevLevels.Equals(DevLevels))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Equals method. Another overload so we can track the exact type of the change
        /// </summary>
        public override bool Equals(DetectorSettings other)
        {
            // The as cast gives null for any other settings type, and the typed Equals returns
            // false on null, so settings of another model never compare equal.
            if (Equals(other as TelrovexDetectorSettings))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Equals method. Another overload so we can track the exact type of the change
        /// </summary>
        public override bool Equals(DeviceSettings other)
        {
            if (Equals(other as TelrovexDetectorSettings))
                return true;
            else
                return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TelrovexDetectorSettings);
        }


        /// <summary>
        /// GetHashCode implemented to eliminate compiler warning CS0659
        /// </summary>
        /// <returns>Default base hashcode</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion Equals

        //-----------------------------------------------------------
    }
}
