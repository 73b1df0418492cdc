/*
 * Extends the alarm settings of DeviceLevels with four Telrovex switches and gives the set copy
 * and value equality. Clone and Equals work over the same sixteen values: DetectorLevel, the
 * Fire1, Fire2, PreAlarm and Aux levels and delays, AlarmFactor, ClassifireOverride,
 * AutoFastLearnEnable and the four switches. A value added to the base class must be added to both
 * methods to take part in copying and comparing. The object and DeviceLevels overloads of Equals
 * cast with as and forward to the typed one.
 */
using System;

namespace RemoteModel.Model
{
    /// <summary>
    /// Alarm levels, delays and flags from DeviceLevels, plus four Telrovex switches: LddEnable,
    /// FastLearnEnable, Classifire3D and DemoMode.
    /// </summary>
    [Serializable]
    public class DeviceLevelsTelrovex : DeviceLevels, IEquatable<DeviceLevelsTelrovex>
    {
        private bool _lddEnable;
        public bool LddEnable
        {
            get { return _lddEnable; }
            set { SetProperty(ref _lddEnable, value, "LddEnable"); }
        }
        private bool _fastLearnEnable;
        public bool FastLearnEnable
        {
            get { return _fastLearnEnable; }
            set { SetProperty(ref _fastLearnEnable, value, "FastLearnEnable"); }
        }
        private bool _classifire3D;
        public bool Classifire3D
        {
            get { return _classifire3D; }
            set { SetProperty(ref _classifire3D, value, "Classifire3D"); }
        }
        private bool _demoMode;
        public bool DemoMode
        {
            get { return _demoMode; }
            set { SetProperty(ref _demoMode, value, "DemoMode"); }
        }

        public DeviceLevelsTelrovex()
        {
        }

        /// <summary>
        /// Builds a new instance and assigns each of the sixteen values itself, with no call to a
        /// base Clone. This list and the one in Equals must therefore be kept in step.
        /// </summary>
        public override object Clone()
        {
            return new DeviceLevelsTelrovex()
                   {
                       DetectorLevel = DetectorLevel,
                       Fire1Level = Fire1Level, Fire1Delay = Fire1Delay,
                       Fire2Level = Fire2Level, Fire2Delay = Fire2Delay,
                       PreAlarmLevel = PreAlarmLevel, PreAlarmDelay = PreAlarmDelay,
                       AuxLevel = AuxLevel, AuxDelay = AuxDelay,
                       AlarmFactor = AlarmFactor, ClassifireOverride = ClassifireOverride,
                       AutoFastLearnEnable = AutoFastLearnEnable, DemoMode = DemoMode,
                       FastLearnEnable = FastLearnEnable, Classifire3D = Classifire3D,
                       LddEnable = LddEnable
                   };
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceLevelsTelrovex);
        }

        public override bool Equals(DeviceLevels other)
        {
            return Equals(other as DeviceLevelsTelrovex);
        }

        /// <summary>
        /// The exact types must match, so a subclass instance never equals one of this type. Any
        /// single differing level, delay or switch gives false.
        /// </summary>
        public bool Equals(DeviceLevelsTelrovex other)
        {
            if (other != null && other.GetType() == GetType() &&
                other.LddEnable == LddEnable && other.FastLearnEnable == FastLearnEnable &&
                other.Classifire3D == Classifire3D && other.DemoMode == DemoMode &&
                other.DetectorLevel == DetectorLevel && other.Fire1Level == Fire1Level &&
                other.Fire1Delay == Fire1Delay && other.Fire2Level == Fire2Level &&
                other.Fire2Delay == Fire2Delay && other.PreAlarmDelay == PreAlarmDelay &&
                other.AuxLevel == AuxLevel && other.AuxDelay == AuxDelay &&
                other.AlarmFactor == AlarmFactor && other.ClassifireOverride == ClassifireOverride &&
                other.AutoFastLearnEnable == AutoFastLearnEnable &&
                other.PreAlarmLevel == PreAlarmLevel)
                return true;
            return false;
        }

        /// <summary>
        /// Delegates to the DeviceLevels hash.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
