/*
 * Gives the standard Multisense variant its own type. It adds no fields but overrides Clone and
 * every Equals entry point, so copies and comparisons stay typed as
 * DeviceLevelsMultisenseStandard. Clone repeats the parent's field list instead of calling the
 * parent, because the parent's Clone would create a plain DeviceLevelsMultisense. The typed Equals
 * compares the same values as the parent, after an exact runtime type check.
 */
using System;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceLevelsMultisenseStandard : DeviceLevelsMultisense, IEquatable<DeviceLevelsMultisenseStandard>
    {
        public DeviceLevelsMultisenseStandard() : base()
        {

        }

        /// <summary>
        /// Has to list every value the parent copies. A field that is added to
        /// DeviceLevelsMultisense but not listed here is left at its default in the clone.
        /// </summary>
        public override object Clone()
        {
            return new DeviceLevelsMultisenseStandard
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
            return Equals(obj as DeviceLevelsMultisenseStandard);
        }

        /// <summary>
        /// Any DeviceLevels that is not this subclass casts to null, so a plain
        /// DeviceLevelsMultisense with identical values compares unequal.
        /// </summary>
        public override bool Equals(DeviceLevels other)
        {
            return Equals(other as DeviceLevelsMultisenseStandard);
        }

        public bool Equals(DeviceLevelsMultisenseStandard other)
        {
            // Uses the same field list as the parent's typed Equals, so both have to change
            // together when a field is added.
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

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
