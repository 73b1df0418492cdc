/*
 * Abstract base model for a device's alarm thresholds: fire 1, fire 2, pre-alarm and aux levels
 * with their delays, plus alarm factor, ClassifireOverride, the fast-learn flag and detector
 * level. Each value lives in a private field written through BindableBase.SetProperty. The fire 2
 * level is held as two bytes, a whole part and hundredths, and Fire2LevelCombined converts between
 * them and one double. The Restriction members give fixed bounds that no setter here applies.
 * XmlInclude lets XmlSerializer handle the four listed derived types through this base.
 */
using System;
using System.Xml.Serialization;
using RemoteModel.Helpers;

namespace RemoteModel.Model
{
    [Serializable]
	[XmlInclude(typeof(DeviceLevelsTelrovex))]
	[XmlInclude(typeof(DeviceLevelsNano))]
	[XmlInclude(typeof(DeviceLevelsMultisenseStandard))]
	[XmlInclude(typeof(DeviceLevelsMultisense))]
	public abstract class DeviceLevels : BindableBase, ICloneable, IEquatable<DeviceLevels>
    {
        #region Fields

        private byte _fire1Level;
        private byte _fire1Delay;
        private byte _fire2Level;
        /// <summary>
        /// Hundredths of the fire 2 level; Fire2LevelCombined divides it by 100 and adds
        /// Fire2Level, so 46 here with 3 in Fire2Level reads as 3.46.
        /// </summary>
        private byte _fire2Level2;
	    /// <summary>
	    /// Holds only the last value passed to the Fire2LevelCombined setter; the getter ignores it
	    /// and recomputes from the two byte parts, so a later direct write to Fire2Level or
	    /// Fire2Level2 changes the getter's result but not this field.
	    /// </summary>
	    private double _fire2LevelCombined;
        private byte _fire2Delay;
        private byte _preAlarmLevel;
        private byte _preAlarmDelay;
        private byte _auxLevel;
        private byte _auxDelay;
        private byte _alarmFactor;
        private byte _classifireOverride;
        private bool _autoFastLearnEnable;
        private byte _detectorLevel;

        #endregion

        #region Properties

        /// <summary>
        /// DetectorLevel
        /// </summary>
        public byte DetectorLevel
        {
            get { return _detectorLevel; }
            set { SetProperty(ref _detectorLevel, value); }
        }

        /// <summary>
        /// Fire1Level
        /// </summary>
        public byte Fire1Level
        {
            get { return _fire1Level; }
            set
            {
                SetProperty(ref _fire1Level, value);
            }
        }

        /// <summary>
        /// Fire1Delay
        /// </summary>
        public byte Fire1Delay
        {
            get { return _fire1Delay; }
            set { SetProperty(ref _fire1Delay, value); }
        }

        /// <summary>
        /// Fire2Level
        /// </summary>
        public byte Fire2Level
        {
            get { return _fire2Level; }
            set
            {
                SetProperty(ref _fire2Level, value);
            }
        }

        /// <summary>
        /// Fire2Level2
        /// </summary>
        public byte Fire2Level2
        {
            get { return _fire2Level2; }
            set
            {
                SetProperty(ref _fire2Level2, value);
            }
        }

        /// <summary>
        /// Fire2LevelCombined
        /// </summary>
		public double Fire2LevelCombined
		{
			// A byte divided by a float literal makes the sum a float that is then widened to
			// double, so 3 and 46 give about 3.4600000381 rather than exactly 3.46. Fire2Level2 is
			// not limited to 99 when set directly: 3 and 150 read back as 4.5.
			get { return Fire2Level + Fire2Level2 / 100f; }
			set
			{
				// The two parts are written before SetProperty, so anything reading the getter on
				// the combined change sees the new parts. Both come from the value rounded to
				// hundredths: 3.456 gives Fire2Level 3 and Fire2Level2 = round(345.6) % 100 = 46,
				// which reads back as 3.46, and 3.996 gives 4 and 0. The casts are unchecked, so
				// values outside 0..255 wrap.
				Fire2Level = (byte)(int)(Math.Round(value * 100) / 100);
				Fire2Level2 = (byte)(Math.Round(value * 100) % 100);
				SetProperty(ref _fire2LevelCombined, value);
			}
		}

        /// <summary>
        /// Fire2Delay
        /// </summary>
        public byte Fire2Delay
        {
            get { return _fire2Delay; }
            set { SetProperty(ref _fire2Delay, value); }
        }

        /// <summary>
        /// PreAlarmLevel
        /// </summary>
        public byte PreAlarmLevel
        {
            get { return _preAlarmLevel; }
            set { SetProperty(ref _preAlarmLevel, value); }
        }

        /// <summary>
        /// PreAlarmDelay
        /// </summary>
        public byte PreAlarmDelay
        {
            get { return _preAlarmDelay; }
            set { SetProperty(ref _preAlarmDelay, value); }
        }

        /// <summary>
        /// AuxLevel
        /// </summary>
        public byte AuxLevel
        {
            get { return _auxLevel; }
            set { SetProperty(ref _auxLevel, value); }
        }

        /// <summary>
        /// AuxDelay
        /// </summary>
        public byte AuxDelay
        {
            get { return _auxDelay; }
            set { SetProperty(ref _auxDelay, value); }
        }

        /// <summary>
        /// AlarmFactor
        /// </summary>
        public byte AlarmFactor
        {
            get { return _alarmFactor; }
            set { SetProperty(ref _alarmFactor, value); }
        }
        
        /// <summary>
        /// ClassifireOverride
        /// </summary>
        public byte ClassifireOverride
        {
            get { return _classifireOverride; }
            set { SetProperty(ref _classifireOverride, value); }
        }

        /// <summary>
        /// AutoFastLearnEnable
        /// </summary>
        public bool AutoFastLearnEnable
        {
            get { return _autoFastLearnEnable; }
            set { SetProperty(ref _autoFastLearnEnable, value); }
        }

        #region Restriction

        /// <summary>
        /// Read-only constants that return the same numbers on every instance, since none is
        /// virtual. Nothing in this class clamps a setter to them, so a caller that wants
        /// Fire1Level in 8..10 must check the value before writing it.
        /// </summary>
        public double MaxFire2Level { get { return 25; } }
        public double MinFire2Level { get { return 1; } }
        public int MaxFire1Level { get { return 10; } }
        public int MinFire1Level { get { return 8; } }
        public int MaxPreLevel {get { return 8; }}
        public int MinPreLevel { get { return 3; } } 
        public int MaxAuxLevel { get { return 10; } }
        public int MinAuxLevel { get { return 2; } }
        public int MaxAlarmFactor { get { return 8; } }
        public int MinAlarmFactor { get { return 0; } }
        /// <summary>
        /// A second alarm factor range, 4..8, alongside MinAlarmFactor..MaxAlarmFactor of 0..8;
        /// which one applies is decided outside this class.
        /// </summary>
        public int MaxAlarmFactorStandard { get { return 8; } }
        public int MinAlarmFactorStandard { get { return 4; } }
        public int MaxClassi { get { return 99; } }
        public int MinClassi { get { return 0; } }

        /// <summary>
        /// Every delay range is 0..90, while the level ranges differ per alarm stage.
        /// </summary>
        public int MaxFire2Delay { get { return 90; } }
        public int MinFire2Delay { get { return 0; } }
        public int MaxFire1Delay { get { return 90; } }
        public int MinFire1Delay { get { return 0; } }
        public int MaxPreDelay { get { return 90; } }
        public int MinPreDelay { get { return 0; } }
        public int MaxAuxDelay { get { return 90; } }
        public int MinAuxDelay { get { return 0; } }
        #endregion



        #endregion

        #region Methods

		/// <summary>
		/// Abstract, so each derived levels type supplies its own copy and its own equality over
		/// its fields.
		/// </summary>
		public abstract object Clone();

		public abstract bool Equals(DeviceLevels other);
		#endregion
    }
}
