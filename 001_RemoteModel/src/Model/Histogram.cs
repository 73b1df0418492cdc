/*
 * Collects one detector's histogram readings as bindable properties: sensitivities, alarm values
 * and levels, learn and mode settings, per-pipe flow figures and two class histograms. Scalar
 * fields start at 0, false or the enum's zero value. The constructor creates the five arrays with
 * fixed lengths, 64 classes and 4 pipes. Every settable property writes through SetProperty, while
 * TotalWidthClasses is computed from WidthClasses.
 */
using RemoteModel.Helpers;

namespace RemoteModel.Model
{
    public class Histogram : BindableBase
    {
        /// <summary>
        /// Length of FastHistogramClass and SlowHistogramClass, and the multiplier used by
        /// TotalWidthClasses.
        /// </summary>
        private const int MaxNumberOfClasses = 64;
        /// <summary>
        /// Length of the Flow, FlowHigh and FlowLow arrays, so valid pipe indexes run from 0 to 3.
        /// </summary>
        private const int MaxNumberPipes = 4;

        private byte _alarmFactor;
        private double _mean;
        private double _variance;
        private double _fire2;
        private double _fire1;
        private double _preAlarm;
        private double _auxAlarm;
        private double _detectorOutput;
        private double _sensitivity;
        private double _fire1Sensitivity;
        private double _preAlarmSensitivity;
        private double _auxSensitivity;
        private double _detectorSensitivity;
        private byte _fastLearn;
        private DayNightMode _dayNight;
        private DemoMode _demoModeValue;
        /// <summary>
        /// The constructor builds Flow, FlowHigh and FlowLow with the same length, so one pipe
        /// index is valid in all three.
        /// </summary>
        private double[] _flow;
        private double[] _flowHigh;
        private double[] _flowLow;
        private double _widthClasses;
        private double _fire1Level;
        private double _preAlarmLevel;
        private double _auxAlarmLevel;
        /// <summary>
        /// The constructor builds both histograms with MaxNumberOfClasses entries, so indexes 0 to
        /// 63 are valid in each.
        /// </summary>
        private double[] _fastHistogramClass;
        private double[] _slowHistogramClass;
        private double _filterStatus;
        private bool _isPipeCalibrationActive;
        private bool _isFlowSetupActive;

        /// <summary>
        /// Each of the five sensitivity values is an independent double stored as given; none is
        /// derived from another in this class.
        /// </summary>
        public double Sensitivity
        {
            get
            {
                return _sensitivity;
            }
            set
            {
                SetProperty(ref _sensitivity, value);
            }
        }
        public double Fire1Sensitivity
        {
            get
            {
                return _fire1Sensitivity;
            }
            set
            {
                SetProperty(ref _fire1Sensitivity, value);
            }
        }
        public double PreAlarmSensitivity
        {
            get
            {
                return _preAlarmSensitivity;
            }
            set
            {
                SetProperty(ref _preAlarmSensitivity, value);
            }
        }
        public double AuxSensitivity
        {
            get
            {
                return _auxSensitivity;
            }
            set
            {
                SetProperty(ref _auxSensitivity, value);
            }
        }
        public double DetectorSensitivity
        {
            get
            {
                return _detectorSensitivity;
            }
            set
            {
                SetProperty(ref _detectorSensitivity, value);
            }
        }
        /// <summary>
        /// Mean and Variance are stored as set; this class does not compute them from the histogram
        /// classes.
        /// </summary>
        public double Mean
        {
            get
            {
                return _mean;
            }
            set
            {
                SetProperty(ref _mean, value);
            }
        }
        public double Variance
        {
            get
            {
                return _variance;
            }
            set
            {
                SetProperty(ref _variance, value);
            }
        }
        /// <summary>
        /// Fire2, Fire1, PreAlarm and AuxAlarm are held separately from the Level properties
        /// further down, and this class never compares them.
        /// </summary>
        public double Fire2
        {
            get
            {
                return _fire2;
            }
            set
            {
                SetProperty(ref _fire2, value);
            }
        }
        public double Fire1
        {
            get
            {
                return _fire1;
            }
            set
            {
                SetProperty(ref _fire1, value);
            }
        }
        public double PreAlarm
        {
            get
            {
                return _preAlarm;
            }
            set
            {
                SetProperty(ref _preAlarm, value);
            }
        }
        public double AuxAlarm
        {
            get
            {
                return _auxAlarm;
            }
            set
            {
                SetProperty(ref _auxAlarm, value);
            }
        }
        public double DetectorOutput
        {
            get
            {
                return _detectorOutput;
            }
            set
            {
                SetProperty(ref _detectorOutput, value);
            }
        }
        /// <summary>
        /// Kept as a raw byte with no range check.
        /// </summary>
        public byte FastLearn
        {
            get
            {
                return _fastLearn;
            }
            set
            {
                SetProperty(ref _fastLearn, value);
            }
        }
        /// <summary>
        /// Until set, this holds the DayNightMode value whose number is 0.
        /// </summary>
        public DayNightMode DayNight
        {
            get
            {
                return _dayNight;
            }
            set
            {
                SetProperty(ref _dayNight, value);
            }
        }
        /// <summary>
        /// Until set, this holds the DemoMode value whose number is 0.
        /// </summary>
        public DemoMode DemoModeValue
        {
            get
            {
                return _demoModeValue;
            }
            set
            {
                SetProperty(ref _demoModeValue, value);
            }
        }
        public byte AlarmFactor
        {
            get
            {
                return _alarmFactor;
            }
            set
            {
                SetProperty(ref _alarmFactor, value);
            }
        }
        /// <summary>
        /// The setter replaces the whole array. Writing Flow[i] goes through the getter and does
        /// not call SetProperty. Arrays of any length, or null, are accepted.
        /// </summary>
        public double[] Flow
        {
            get
            {
                return _flow;
            }
            set
            {
                SetProperty(ref _flow, value);
            }
        }
        public double[] FlowHigh
        {
            get
            {
                return _flowHigh;
            }
            set
            {
                SetProperty(ref _flowHigh, value);
            }
        }
        public double[] FlowLow
        {
            get
            {
                return _flowLow;
            }
            set
            {
                SetProperty(ref _flowLow, value);
            }
        }
        /// <summary>
        /// Width of a single class; TotalWidthClasses scales it by the class count.
        /// </summary>
        public double WidthClasses
        {
            get
            {
                return _widthClasses;
            }
            set
            {
                SetProperty(ref _widthClasses, value);
            }
        }
        /// <summary>
        /// Computed on every read and never stored: with WidthClasses at 0.5 it returns 0.5 * 64 =
        /// 32. It has no setter.
        /// </summary>
        public double TotalWidthClasses
        {
            get
            {
                return _widthClasses * MaxNumberOfClasses;
            }
        }
        /// <summary>
        /// Fire1Level, PreAlarmLevel and AuxAlarmLevel are stored apart from Fire1, PreAlarm and
        /// AuxAlarm.
        /// </summary>
        public double Fire1Level
        {
            get
            {
                return _fire1Level;
            }
            set
            {
                SetProperty(ref _fire1Level, value);
            }
        }
        public double PreAlarmLevel
        {
            get
            {
                return _preAlarmLevel;
            }
            set
            {
                SetProperty(ref _preAlarmLevel, value);
            }
        }
        public double AuxAlarmLevel
        {
            get
            {
                return _auxAlarmLevel;
            }
            set
            {
                SetProperty(ref _auxAlarmLevel, value);
            }
        }
        /// <summary>
        /// Follows the same rule as Flow: element writes bypass SetProperty, and nothing ties a
        /// replacement array to 64 entries.
        /// </summary>
        public double[] FastHistogramClass
        {
            get
            {
                return _fastHistogramClass;
            }
            set
            {
                SetProperty(ref _fastHistogramClass, value);
            }
        }
        public double[] SlowHistogramClass
        {
            get
            {
                return _slowHistogramClass;
            }
            set
            {
                SetProperty(ref _slowHistogramClass, value);
            }
        }
        public double FilterStatus
        {
            get
            {
                return _filterStatus;
            }
            set
            {
                SetProperty(ref _filterStatus, value);
            }
        }
        /// <summary>
        /// Both activity flags start false and change only through their setters.
        /// </summary>
        public bool IsPipeCalibrationActive
        {
            get
            {
                return _isPipeCalibrationActive;
            }
            set
            {
                SetProperty(ref _isPipeCalibrationActive, value);
            }
        }
        public bool IsFlowSetupActive
        {
            get
            {
                return _isFlowSetupActive;
            }
            set
            {
                SetProperty(ref _isFlowSetupActive, value);
            }
        }
        /// <summary>
        /// Assigns the arrays through the property setters, so each assignment passes through
        /// SetProperty; every element starts at 0.
        /// </summary>
        public Histogram()
        {
            FastHistogramClass = new double[MaxNumberOfClasses];
            SlowHistogramClass = new double[MaxNumberOfClasses];
            Flow = new double[MaxNumberPipes];
            FlowHigh = new double[MaxNumberPipes];
            FlowLow = new double[MaxNumberPipes];
        }
    }
}
