/*
 * Stores the device's language, units, date format, time format and daylight-saving choice as
 * SenseNET values behind bindable properties. Clone copies the five values into a new instance
 * through their setters. Equals accepts only another object of the exact same type whose five
 * values all match.
 */
using RemoteModel.Helpers;
using System;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceLocalization : BindableBase, ICloneable, IEquatable<DeviceLocalization>
    {
        private SenseNET.Languages _language;
        private SenseNET.Units _units;
        private SenseNET.DateFormat _dateFormat;
        private SenseNET.TimeFormat _timeFormat;
        private SenseNET.SavingDayLight _dayLightSaving;

        public SenseNET.Languages Language
        {
            get { return _language; }
            set
            {
                SetProperty(ref _language, value);
            }
        }

        public SenseNET.Units Units
        {
            get { return _units; }
            set
            {
                SetProperty(ref _units, value);
            }
        }

        public SenseNET.DateFormat DateFormat
        {
            get { return _dateFormat; }
            set
            {
                SetProperty(ref _dateFormat, value);
            }
        }

        public SenseNET.TimeFormat TimeFormat
        {
            get { return _timeFormat; }
            set
            {
                SetProperty(ref _timeFormat, value);
            }
        }

        public SenseNET.SavingDayLight DayLightSaving
        {
            get { return _dayLightSaving; }
            set
            {
                SetProperty(ref _dayLightSaving, value);
            }
        }

        public DeviceLocalization()
        {

        }

        /// <summary>
        /// The fresh instance gets each of the five settings through its setter; the caller casts
        /// the result back from object.
        /// </summary>
        public object Clone()
        {
            return new DeviceLocalization
            {
                Language = this.Language,
                Units = this.Units,
                DateFormat = this.DateFormat,
                TimeFormat = this.TimeFormat,
                DayLightSaving = this.DayLightSaving
            };
        }

        public bool Equals(DeviceLocalization other)
        {
            // The GetType comparison rejects subclasses as well as null, so equality holds only
            // between two objects of the same concrete class.
            if (other != null && other.GetType() == this.GetType())
                if (other.Language == this.Language &&
                    other.Units == this.Units &&
                    other.DateFormat == this.DateFormat &&
                    other.TimeFormat == this.TimeFormat &&
                    other.DayLightSaving == this.DayLightSaving)
                    return true;

            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceLocalization);
        }

        /// <summary>
        /// The hash comes from the base class rather than from the compared settings.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
