/*
 * Holds the Nano alarm level settings: the shared DeviceLevels values plus a fast-learn flag and a
 * fixed-alarm flag. Clone copies the listed shared values and the two flags into a new instance
 * with an object initializer. Equals(object) and the overridden Equals(DeviceLevels) cast and pass
 * on to the typed Equals. The typed Equals requires the same runtime type and then compares the
 * two Nano flags, followed by the shared values.
 */
using System;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceLevelsNano : DeviceLevels, IEquatable<DeviceLevelsNano>
    {
        private bool _fastLearnEnable;
        private bool _fixedAlarms;

        public bool FastLearnEnable
        {
            get { return _fastLearnEnable; }
            set
            {
                SetProperty(ref _fastLearnEnable, value);
            }
        }

        public bool FixedAlarms
        {
            get { return _fixedAlarms; }
            set
            {
                SetProperty(ref _fixedAlarms, value);
            }
        }

        public DeviceLevelsNano() : base()
        {

        }

        /// <summary>
        /// The result is a DeviceLevelsNano typed as object, so callers cast it back. Only the
        /// properties listed in the initializer carry over; any other property keeps its
        /// constructor default.
        /// </summary>
        public override object Clone()
        {
            return new DeviceLevelsNano
            {
                DetectorLevel = this.DetectorLevel,
                Fire1Level = this.Fire1Level,
                Fire1Delay = this.Fire1Delay,
                Fire2Level = this.Fire2Level,                
                Fire2Delay = this.Fire2Delay,
                PreAlarmLevel = this.PreAlarmLevel,
                PreAlarmDelay = this.PreAlarmDelay,
                AuxLevel = this.AuxLevel,
                AuxDelay = this.AuxDelay,
                AlarmFactor = this.AlarmFactor,
                ClassifireOverride = this.ClassifireOverride,
                AutoFastLearnEnable = this.AutoFastLearnEnable,
                FastLearnEnable = this.FastLearnEnable,
                FixedAlarms = this.FixedAlarms
            };
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceLevelsNano);
        }

        /// <summary>
        /// The cast turns a Multisense levels object into null, so levels of different device
        /// families never compare equal.
        /// </summary>
        public override bool Equals(DeviceLevels other)
        {
            return Equals(other as DeviceLevelsNano);
        }

        public bool Equals(DeviceLevelsNano other)
        {
            // Null, a different runtime type or any single differing value returns false; the two
            // Nano flags are checked first.
            if (other != null && other.GetType() == this.GetType())
                if (other.FastLearnEnable == this.FastLearnEnable &&
                    other.FixedAlarms == this.FixedAlarms &&
                    other.DetectorLevel == this.DetectorLevel &&
                    other.Fire1Level == this.Fire1Level &&
                    other.Fire1Delay == this.Fire1Delay &&
                    other.Fire2Level == this.Fire2Level &&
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
        /// Hashing is handed to the base class and does not combine the values compared above.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
