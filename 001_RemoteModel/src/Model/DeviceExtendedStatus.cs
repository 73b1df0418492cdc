/*
 * Holds four SenseNET flag sets, for alarm, fault, warning and setup status, as one bindable
 * model. Both constructors and Clone set all four through their properties. Equals is true only
 * for the same runtime type with all four values equal bit for bit.
 */
using System;
using RemoteModel.Helpers;
using SenseNET;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceExtendedStatus : BindableBase, ICloneable, IEquatable<DeviceExtendedStatus>
    {
        public AlarmFlags AlarmStatus { get { return _alarmStatus; } set { SetProperty(ref _alarmStatus, value); } }
        private AlarmFlags _alarmStatus;

        public FaultFlags FaultStatus { get { return _faultStatus; } set { SetProperty(ref _faultStatus, value); } }
        private FaultFlags _faultStatus;

        public WarningFlags WarningStatus { get { return _warningStatus; } set { SetProperty(ref _warningStatus, value); } }
        private WarningFlags _warningStatus;

        public SetupFlags SetupStatus { get { return _setupStatus; } set { SetProperty(ref _setupStatus, value); } }
        private SetupFlags _setupStatus;

        public DeviceExtendedStatus()
        {
            // The literal 0 converts implicitly to any enum, so each flag set starts with no bits
            // set.
            AlarmStatus = 0;
            FaultStatus = 0;
            WarningStatus  = 0;
            SetupStatus  = 0;
        }
        /// <summary>
        /// Takes the four flag sets as given, without checking which bits are set.
        /// </summary>
        public DeviceExtendedStatus(AlarmFlags alarms, FaultFlags faults, WarningFlags warnings, SetupFlags setup)
        {
            AlarmStatus = alarms;
            FaultStatus = faults;
            WarningStatus = warnings;
            SetupStatus = setup;
        }

        public  object Clone()
        {
            // All four fields are enum values, so copying them yields a fully independent clone.
            var clone = new DeviceExtendedStatus();
            clone.AlarmStatus = AlarmStatus;
            clone.FaultStatus = FaultStatus;
            clone.WarningStatus = WarningStatus;
            clone.SetupStatus = SetupStatus;

            return clone;
        }

        public bool Equals(DeviceExtendedStatus other)
        {
            if (other != null && other.GetType() == GetType())
            {
                // Flag sets compare as whole integers, so any single differing bit, such as one
                // alarm bit, makes them unequal.
                if (other.AlarmStatus != AlarmStatus
                    || other.FaultStatus != FaultStatus
                    || other.WarningStatus != WarningStatus
                    || other.SetupStatus != SetupStatus
                    )
                    return false;

                return true;
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceExtendedStatus);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

    }
}
