/*
 * Carries one snapshot of a device's reported status: status flag sets, learning state, detector
 * and fire, aux and pre-alarm levels, flow with its limits, temperature, drift, blower speed, and
 * a flag telling whether a status was received. Each property stores its value through the base
 * class's SetProperty and has no range check. Clone copies all twenty values into a new instance.
 * Equals and GetHashCode are built over those same twenty values, so a fresh clone compares equal
 * to its source.
 */
using System;
using SenseNET;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceStatus : Helpers.BindableBase, ICloneable, IEquatable<DeviceStatus>
    {
        #region Attributes

        private BasicStatusFlags _basicStatus;

        private StatusFlagsCode _statusFlags;

        private StatusLearning _learningPeriod;

        /// <summary>
        /// Levels, flow and temperature are doubles, while Bargraph, FastLearnTime, FilterStatus
        /// and BlowerSpeed are bytes. A byte property holds only 0 to 255, so an int such as 300
        /// must be converted explicitly before it can be assigned.
        /// </summary>
        private double _detectorLevel;

        private double _correctedLevel;

        private byte _bargraph;

        private double _fire1Level;

        private double _fire2Level;

        private double _auxLevel;

        private double _preAlarmLevel;

        private byte _fastLearnTime;

        private bool _dayNight;

        private byte _filterStatus;

        private double _flow;

        private double _temperature;

        /// <summary>
        /// Drift is the only int field and can hold negative values, unlike the byte fields.
        /// </summary>
        private int _drift;

        private byte _blowerSpeed;

        private double _flowLowLimit;

        private double _flowHighLimit;

        /// <summary>
        /// This flag is included in Clone, Equals and GetHashCode. Two snapshots with identical
        /// readings therefore still differ if only one of them has it set.
        /// </summary>
        private bool _statusReceived;

        #endregion

        #region Properties

        public BasicStatusFlags BasicStatus
        {
            get => _basicStatus;

            set => SetProperty(ref _basicStatus, value);
        }

        public StatusFlagsCode StatusFlags
        {
            get => _statusFlags;

            set => SetProperty(ref _statusFlags, value);
        }

        public StatusLearning LearningPeriod
        {
            get => _learningPeriod;

            set => SetProperty(ref _learningPeriod, value);
        }

        public double DetectorLevel
        {
            get => _detectorLevel;

            set => SetProperty(ref _detectorLevel, value);
        }

        public double CorrectedLevel
        {
            get => _correctedLevel;

            set => SetProperty(ref _correctedLevel, value);
        }

        public byte Bargraph
        {
            get => _bargraph;

            set => SetProperty(ref _bargraph, value);
        }

        public double Fire1Level
        {
            get => _fire1Level;

            set => SetProperty(ref _fire1Level, value);
        }

        public double Fire2Level
        {
            get => _fire2Level;

            set => SetProperty(ref _fire2Level, value);
        }

        public double AuxLevel
        {
            get => _auxLevel;

            set => SetProperty(ref _auxLevel, value);
        }

        public double PreAlarmLevel
        {
            get => _preAlarmLevel;

            set => SetProperty(ref _preAlarmLevel, value);
        }

        public byte FastLearnTime
        {
            get => _fastLearnTime;

            set => SetProperty(ref _fastLearnTime, value);
        }

        public bool DayNight
        {
            get => _dayNight;

            set => SetProperty(ref _dayNight, value);
        }

        public byte FilterStatus
        {
            get => _filterStatus;

            set => SetProperty(ref _filterStatus, value);
        }

        public double Flow
        {
            get => _flow;

            set => SetProperty(ref _flow, value);
        }

        public double Temperature
        {
            get => _temperature;

            set => SetProperty(ref _temperature, value);
        }

        public int Drift
        {
            get => _drift;

            set => SetProperty(ref _drift, value);
        }

        public byte BlowerSpeed
        {
            get => _blowerSpeed;

            set => SetProperty(ref _blowerSpeed, value);
        }

        public double FlowLowLimit
        {
            get => _flowLowLimit;

            set => SetProperty(ref _flowLowLimit, value);
        }

        public double FlowHighLimit
        {
            get => _flowHighLimit;

            set => SetProperty(ref _flowHighLimit, value);
        }

        public bool StatusReceived
        {
            get => _statusReceived;


            set => SetProperty(ref _statusReceived, value);
            
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Leaves every field at its default: numbers are zero, flags are false, and each flag type
        /// holds its default value.
        /// </summary>
        public DeviceStatus()
        {
        }

        #endregion

        /// <summary>
        /// Assigns the values in declaration order through the setters of a new instance. A
        /// property added to the class must also be added here, in Equals and in GetHashCode, or
        /// clones and comparisons will leave it out.
        /// </summary>
        public object Clone()
        {
            return new DeviceStatus
            {
                BasicStatus = BasicStatus,
                StatusFlags = StatusFlags,
                LearningPeriod = LearningPeriod,
                DetectorLevel = DetectorLevel,
                CorrectedLevel = CorrectedLevel,
                Bargraph = Bargraph,
                Fire1Level = Fire1Level,
                Fire2Level = Fire2Level,
                AuxLevel = AuxLevel,
                PreAlarmLevel = PreAlarmLevel,
                FastLearnTime = FastLearnTime,
                DayNight = DayNight,
                FilterStatus = FilterStatus,
                Flow = Flow,
                Temperature = Temperature,
                Drift = Drift,
                BlowerSpeed = BlowerSpeed,
                FlowLowLimit = FlowLowLimit,
                FlowHighLimit = FlowHighLimit,
                StatusReceived = StatusReceived
            };
        }

        public bool Equals(DeviceStatus other)
        {
            // Doubles are compared exactly with ==, so two readings that differ only in the last
            // bit, for example 0.1 + 0.2 against 0.3, count as different snapshots. The GetType
            // check also keeps a derived-class instance from equalling a base instance.
            if (other != null && other.GetType() == GetType()
                              && other.BasicStatus == BasicStatus 
                              && other.StatusFlags == StatusFlags
                              && other.LearningPeriod == LearningPeriod
                              && other.DetectorLevel == DetectorLevel
                              && other.CorrectedLevel == CorrectedLevel
                              && other.Bargraph == Bargraph
                              && other.Fire1Level == Fire1Level
                              && other.Fire2Level == Fire2Level
                              && other.AuxLevel == AuxLevel
                              && other.PreAlarmLevel == PreAlarmLevel
                              && other.FastLearnTime == FastLearnTime
                              && other.DayNight == DayNight
                              && other.FilterStatus == FilterStatus
                              && other.Flow == Flow
                              && other.Temperature == Temperature
                              && other.Drift == Drift
                              && other.BlowerSpeed == BlowerSpeed
                              && other.FlowLowLimit == FlowLowLimit
                              && other.FlowHighLimit == FlowHighLimit
                              && other.StatusReceived == StatusReceived)
            {
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            // The as cast gives null for null or for any unrelated type, and the typed Equals
            // returns false for null.
            return Equals(obj as DeviceStatus);
        }

        public override int GetHashCode()
        {
            // Builds an anonymous object over the twenty values and returns its hash. Because the
            // values are mutable, an instance stored in a hash-based collection gets a different
            // hash if any property is set afterwards.
            return new
            {
                BasicStatus, StatusFlags, LearningPeriod, DetectorLevel, CorrectedLevel, Bargraph, Fire1Level, Fire2Level,
                AuxLevel, PreAlarmLevel, FastLearnTime, DayNight, FilterStatus, Flow, Temperature, Drift, BlowerSpeed,
                FlowLowLimit, FlowHighLimit, StatusReceived
            }.GetHashCode();
        }
    }
}
