/*
 * Gathers the settings groups of a Multisense display module: those inherited from
 * CommandModuleSettings plus input/output, localization, screen, TCP/IP, e-mail and BMS groups
 * declared here. The constructor installs the Multisense-specific group objects. Clone builds a
 * new instance and replaces each group with a clone of the source's, and Equals walks the same
 * twelve groups in the same order. Both cast several groups to their Multisense types, so those
 * groups must keep the subtypes the constructor sets. The overloads taking base types all route to
 * the typed Equals.
 */
using System;



namespace RemoteModel.Model
{
    [Serializable]
    public class MultisenseDisplaySettings : CommandModuleSettings, IEquatable<MultisenseDisplaySettings>
    {
        #region Properties

        //-----------------------------------------------------------
        //  Input/Output Settings
        //-----------------------------------------------------------
        private DeviceInputOutputDisplay _devInputOutput;
        public DeviceInputOutputDisplay DevInputOutput
        {
            get { return _devInputOutput; }
            set { SetProperty(ref _devInputOutput, value); }
        }

        //-----------------------------------------------------------
        //  Localization Settings
        //-----------------------------------------------------------
        private DeviceLocalization _devLocalization;
        public DeviceLocalization DevLocalization
        {
            get { return _devLocalization; }
            set { SetProperty(ref _devLocalization, value); }
        }

        //-----------------------------------------------------------
        //  Screen Properties Settings
        //-----------------------------------------------------------
        private DeviceScreenProps _devScreenProps;
        public DeviceScreenProps DevScreenProps
        {
            get { return _devScreenProps; }
            set { SetProperty(ref _devScreenProps, value); }
        }

        //-----------------------------------------------------------
        //  TCP/IP Setup Settings
        //-----------------------------------------------------------
        private DeviceTCPIP _devTCPIP;
        public DeviceTCPIP DevTCPIP
        {
            get { return _devTCPIP; }
            set { SetProperty(ref _devTCPIP, value); }

        }

        //-----------------------------------------------------------
        //  E-Mail Setup Settings
        //-----------------------------------------------------------
        private DeviceEmail _devEmail;
        public DeviceEmail DevEmail
        {
            get { return _devEmail; }
            set { SetProperty(ref _devEmail, value); }
        }

        //-----------------------------------------------------------
        //  BMS Setup Settings
        //----------------------------------------------------------- 
        private DeviceBMS _devBMS;
        public DeviceBMS DevBMS
        {
            get { return _devBMS; }
            set { SetProperty(ref _devBMS, value); }
        }
        #endregion Properties


        //-----------------------------------------------------------

        #region Constructor
        public MultisenseDisplaySettings()
        {
            // The groups assigned here fix the subtypes that Clone and Equals later cast to.
            // Replacing DevInfo, DevActions or DevPasswords with another subtype makes those casts
            // throw InvalidCastException. DevTime and DevMatrixScan are not assigned here, yet
            // Clone and Equals call into them, so they must be non-null by then.
            DevInfo =           new DeviceInfoMultisense();
            DevBusSetup =       new DeviceBusSetupMultisense();
            DevInputOutput =    new DeviceInputOutputDisplay();
            DevLocalization =   new DeviceLocalization();
            DevPasswords =      new DeviceMultisensePasswords();
            DevScreenProps =    new DeviceScreenProps();
            DevTCPIP =          new DeviceTCPIP();
            DevActions =        new DeviceActionsMultisenseDisplay();
            DevEmail =          new DeviceEmail();
            DevBMS =            new DeviceBMS();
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
            // The new instance first receives fresh groups from the constructor. Each one is then
            // overwritten with a clone of the matching source group, so no group object is shared
            // between copy and source.
            MultisenseDisplaySettings res = new MultisenseDisplaySettings();

            res.DevInfo =           (DeviceInfoMultisense)DevInfo.Clone();
            res.DevInputOutput =    (DeviceInputOutputDisplay)DevInputOutput.Clone();
            res.DevActions =        (DeviceActionsMultisenseDisplay)DevActions.Clone();
            res.DevTime =           (DeviceTime)DevTime.Clone();
            res.DevBMS =            (DeviceBMS)DevBMS.Clone();
            // The cast names only DeviceBusSetup, so whatever bus-setup subtype the source holds
            // is accepted here.
            res.DevBusSetup =       (DeviceBusSetup)DevBusSetup.Clone();
            res.DevEmail =          (DeviceEmail)DevEmail.Clone();
            res.DevTCPIP =          (DeviceTCPIP)DevTCPIP.Clone();
            res.DevLocalization =   (DeviceLocalization)DevLocalization.Clone();
            res.DevScreenProps =    (DeviceScreenProps)DevScreenProps.Clone();
            res.DevMatrixScan =     (DeviceMatrixScan)DevMatrixScan.Clone();
            res.DevPasswords =      (DeviceMultisensePasswords)DevPasswords.Clone();
            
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
        public bool Equals(MultisenseDisplaySettings other)
        {
            // Each group's Equals is called on other's group with this instance's group as the
            // argument, so other's groups must be non-null. Evaluation stops at the first group
            // that differs, and the GetType test makes a derived instance unequal. For example,
            // two settings that differ only in DevBMS.ModbusPort, 502 against 503, fail at the
            // DevBMS line and return false.
            if (other != null
                    && (other.GetType() == this.GetType())
                    && other.DevInfo.Equals((DeviceInfoMultisense)DevInfo)
                    && other.DevInputOutput.Equals(DevInputOutput)
                    && other.DevActions.Equals((DeviceActionsMultisenseDisplay)DevActions)
                    && other.DevTime.Equals(DevTime)
                    && other.DevBMS.Equals(DevBMS)
                    && other.DevBusSetup.Equals(DevBusSetup)
                    && other.DevEmail.Equals(DevEmail)
                    && other.DevTCPIP.Equals(DevTCPIP)
                    && other.DevLocalization.Equals(DevLocalization)
                    && other.DevScreenProps.Equals(DevScreenProps)
                    && other.DevMatrixScan.Equals(DevMatrixScan)
                    && other.DevPasswords.Equals((DeviceMultisensePasswords)DevPasswords)
                )
            {
                return true;
            }
            else
                return false;
        }
        
        /// <summary>
        /// Equals method. Another overload so we can track the exact type of the change
        /// </summary>
        public override bool Equals(CommandModuleSettings other)
        {
            // Lets callers holding a CommandModuleSettings reference compare through the typed
            // overload. Any other subtype becomes null through as and returns false.
            if (Equals(other as MultisenseDisplaySettings))
                return true;
            else
                return false;
        }
       
        /// <summary>
        /// Equals method. Another overload so we can track the exact type of the change
        /// </summary>
        public override bool Equals(DeviceSettings other)
        {
            // Does the same routing for a DeviceSettings reference, so comparisons typed at either
            // base class reach the group-by-group check.
            if (Equals(other as MultisenseDisplaySettings))
                return true;
            else
                return false;
        }

        public override bool Equals(object obj)
        {
            // Routes object comparisons the same way. Because the typed overload compares groups
            // by value, two separately built instances with matching groups are equal.
            return Equals(obj as MultisenseDisplaySettings);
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
