/*
 * Holds the Multisense alarm level settings: the shared DeviceLevels values plus five extra flags
 * and a working alarm factor, each set through SetProperty. Clone builds a new instance with an
 * object initializer that copies the shared level, delay and flag values and these five, so any
 * new field has to be added to that list by hand. Equals(object) and the overridden
 * Equals(DeviceLevels) both cast and pass on to the typed Equals. The typed Equals requires the
 * exact same runtime type and then compares the values one by one. Hashing is left to the base
 * class.
 */
using System;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceLevelsMultisense : DeviceLevels, IEquatable<DeviceLevelsMultisense>
    {
        /// <summary>
        /// Backing fields for the five Multisense-only settings; the shown code writes them only
        /// through their property setters.
        /// </summary>
        private bool _lddEnable;
        private bool _cascadingAlarms;
        private bool _delayOverride;
        private int _alarmFactorWorking;
        private bool _demoMode;

        public bool LddEnable
        {
            get { return _lddEnable; }
            set
            {
                SetProperty(ref _lddEnable, value);
            }
        }

        public bool CascadingAlarms
        {
            get { return _cascadingAlarms; }
            set
            {
                SetProperty(ref _cascadingAlarms, value);
            }
        }

        public int AlarmFactorWorking
        {
            get { return _alarmFactorWorking; }
            set
            {
                SetProperty(ref _alarmFactorWorking, value);
            }
        }

        public bool DelayOverride
        {
            get { return _delayOverride; }
            set
            {
                SetProperty(ref _delayOverride, value);
            }
        }

        public bool DemoMode
        {
            get { return _demoMode; }
            set
            {
                SetProperty(ref _demoMode, value);
            }
        }

        public DeviceLevelsMultisense() : base()
        {

        }

        /// <summary>
        /// Returns a DeviceLevelsMultisense typed as object, so callers cast it back. Each listed
        /// value is assigned through its setter on the new instance, and a value left out of this
        /// list keeps its default in the copy.
        /// </summary>
        public override object Clone()
        {
            return new DeviceLevelsMultisense
            {
                DetectorLevel = this.DetectorLevel,
                Fire1Level = this.Fire1Level,
                Fire1Delay = this.Fire1Delay,
                Fire2Level = this.Fire2Level,                
                Fire2Level2 = this.Fire2Level2,
                Fire2Delay = this.Fire2Delay,
                PreAlarmLevel = this.PreAlarmLevel,
                PreAlarmDelay = this.PreAlarmDelay,
                AuxLevel = this.AuxLevel,
                AuxDelay = this.AuxDelay,
                AlarmFactor = this.AlarmFactor,
                ClassifireOverride = this.ClassifireOverride,
                AutoFastLearnEnable = this.AutoFastLearnEnable,
                DemoMode = this.DemoMode,
                LddEnable = this.LddEnable,
                CascadingAlarms = this.CascadingAlarms,
                AlarmFactorWorking = this.AlarmFactorWorking,
                DelayOverride = this.DelayOverride
            };
        }

        public override bool Equals(object obj)
        {
            // The cast turns null and any object that is not a DeviceLevelsMultisense into null,
            // which the typed Equals then rejects.
            return Equals(obj as DeviceLevelsMultisense);
        }

        /// <summary>
        /// Overrides the base DeviceLevels comparison, so a call through a DeviceLevels reference
        /// also checks the Multisense fields. Levels of another family cast to null here and give
        /// false.
        /// </summary>
        public override bool Equals(DeviceLevels other)
        {
            return Equals(other as DeviceLevelsMultisense);
        }

        public bool Equals(DeviceLevelsMultisense other)
        {
            // The exact type test makes a DeviceLevelsMultisenseStandard unequal to a
            // DeviceLevelsMultisense with identical values, whichever of the two Equals is called
            // on, so equality stays symmetric across the subclass.
            if (other != null && other.GetType() == this.GetType())
                if (other.LddEnable == this.LddEnable &&
                    other.CascadingAlarms == this.CascadingAlarms &&
                    other.AlarmFactorWorking == this.AlarmFactorWorking &&
                    other.DelayOverride == this.DelayOverride &&
                    other.DemoMode == this.DemoMode &&
                    other.DetectorLevel == this.DetectorLevel &&
                    other.Fire1Level == this.Fire1Level &&
                    other.Fire1Delay == this.Fire1Delay &&
                    other.Fire2Level == this.Fire2Level &&
                    other.Fire2Level2 == this.Fire2Level2 &&
                    other.Fire2Delay == this.Fire2Delay &&
                    other.PreAlarmDelay == this.PreAlarmDelay &&
                    other.AuxLevel == this.AuxLevel &&
                    other.AuxDelay == this.AuxDelay &&
                    other.AlarmFactor == this.AlarmFactor &&
                    other.ClassifireOverride == this.ClassifireOverride &&
                    other.AutoFastLearnEnable == this.AutoFastLearnEnable &&
                    other.PreAlarmLevel == this.PreAlarmLevel)
                    return true;
            return false;
        }

        /// <summary>
        /// Returns the base class hash and does not mix in the values that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
