using System;



namespace RemoteModel.Model
{
    /// <summary>
    /// Settings set for a Multisense detector. It holds the detector groups plus an input/output
    /// group, without the relay, front-panel and power groups of the Telrovex set.
    /// </summary>
    [Serializable]
    public class MultisenseDetectorSettings : DetectorSettings, IEquatable<MultisenseDetectorSettings>
    {
        #region Properties

        //-----------------------------------------------------------
        //  Input/Output Settings
        //-----------------------------------------------------------
        private DeviceInputOutput _devInputOutput;
        public DeviceInputOutput DevInputOutput
        {
            get { return _devInputOutput; }
            set { SetProperty(ref _devInputOutput, value); }
        }
        #endregion


        //-----------------------------------------------------------

        #region Constructor
        public MultisenseDetectorSettings()
            : base()
        {
            // Installs the Multisense subtypes that Clone and Equals cast to for DevInfo,
            // DevActions, DevMiscellaneous and DevLevels. DevTime, Diag and DevReference are not
            // set here, but Clone and Equals call into them, so they must be non-null by then.
            DevInfo         = new DeviceInfoMultisense();
            DevFlow         = new DeviceFlowMultisense();
            DevLevels       = new DeviceLevelsMultisense();
            DevInputOutput  = new DeviceInputOutput();
            DevDayNight     = new DeviceDayNightMultisense();
            DevActions      = new DeviceActionsMultisenseDetector();
            DevMiscellaneous= new DeviceMiscellaneousMultisense();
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
            MultisenseDetectorSettings res = new MultisenseDetectorSettings();

            res.DevInfo =               (DeviceInfoMultisense)DevInfo.Clone();
            res.DevInputOutput =        (DeviceInputOutput)DevInputOutput.Clone();
            res.DevActions =            (DeviceActionsMultisenseDetector)DevActions.Clone();
            res.DevTime =               (DeviceTime)DevTime.Clone();
            // DevFlow and DevDayNight are cast only to their base types, so whichever subtype
            // their own Clone returns is accepted.
            res.DevFlow =               (DeviceFlow)DevFlow.Clone();
            res.Diag =                  (DeviceDiagnostics)Diag.Clone();
            res.DevDayNight =           (DeviceDayNight)DevDayNight.Clone();
            res.DevReference =          (DeviceReference)DevReference.Clone();
            res.DevMiscellaneous =      (DeviceMiscellaneousMultisense)DevMiscellaneous.Clone();
            res.DevLevels =             (DeviceLevelsMultisense)DevLevels.Clone();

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
        public bool Equals(MultisenseDetectorSettings other)
        {
            // Evaluation stops at the first differing group. Other's groups must be non-null
            // because their Equals is called, and the type check rejects derived classes.
            if (other != null
                    && (other.GetType() == this.GetType())
                    && other.DevInfo.Equals((DeviceInfoMultisense)DevInfo)
                    && other.DevInputOutput.Equals(DevInputOutput)                
                    && other.DevActions.Equals((DeviceActionsMultisenseDetector)DevActions)
                    && other.DevTime.Equals(DevTime)
                    && other.DevFlow.Equals(DevFlow)
                    && other.Diag.Equals(Diag)
                    && other.DevDayNight.Equals(DevDayNight)
                    && other.DevReference.Equals(DevReference)
                    && other.DevMiscellaneous.Equals((DeviceMiscellaneousMultisense)DevMiscellaneous)
                    && other.DevLevels.Equals((DeviceLevelsMultisense)DevLevels)
                )
                return true;
            else
                return false;
        }
        
        /// <summary>
        /// Equals method. Another overload so we can track the exact type of the change
        /// </summary>
        public override bool Equals(DetectorSettings other)
        {
            // Any other detector model becomes null through as, so the typed Equals returns false
            // for it.
            if (Equals(other as MultisenseDetectorSettings))
                return true;
            else
                return false;
        }
       
        /// <summary>
        /// Equals method. Another overload so we can track the exact type of the change
        /// </summary>
        public override bool Equals(DeviceSettings other)
        {
            if (Equals(other as MultisenseDetectorSettings))
                return true;
            else
                return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MultisenseDetectorSettings);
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
