/*
 * Holds a device clock setting as separate hour, minute and second bytes plus a Date, and exposes
 * bounds for callers. The constructor starts from midnight on MinDate. Clone copies the four
 * values into a new instance, and Equals and GetHashCode use the same four values.
 */
using System;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceTime : Helpers.BindableBase, IEquatable<DeviceTime>
    {
        #region Constants

        /// <summary>
        /// The setters do not enforce these bounds, and Seconds has no bounds of its own here.
        /// MinDate and MaxDate build a new DateTime on each read.
        /// </summary>
        public int MinHours => 0;

        public int MaxHours => 23;

        public int MinMinutes => 0;

        public int MaxMinutes => 59;

        public DateTime MinDate => new DateTime(2015, 1, 1);

        public DateTime MaxDate => new DateTime(2037, 1, 1);
        #endregion

        #region Attributes
        private byte _hours;

        private byte _minutes;

        private byte _seconds;

        private DateTime _date;
        #endregion

        #region Properties

        public byte Hours
        {
            get => _hours;


            set => SetProperty(ref _hours, value);
            
        }

        public byte Minutes
        {
            get => _minutes;


            set => SetProperty(ref _minutes, value);
            
        }

        public byte Seconds
        {
            get => _seconds;


            set => SetProperty(ref _seconds, value);
            
        }

        public DateTime Date
        {
            get => _date;

            set => SetProperty(ref _date, value);
        }
        #endregion

        #region Constructors

        public DeviceTime()
        {
            Seconds = 0;
            Minutes = 0;
            Hours = 0;
            Date = MinDate;
        }
        #endregion

        /// <summary>
        /// This is a public method only: the class does not implement ICloneable, so callers need a
        /// DeviceTime reference to use it.
        /// </summary>
        public object Clone()
        {
            return new DeviceTime
            {
                Hours = Hours,
                Minutes = Minutes,
                Seconds = Seconds,
                Date = Date
            };
        }

        public bool Equals(DeviceTime other)
        {
            // Date.Equals compares ticks only. The DateTime Kind therefore does not affect the
            // result, but any time-of-day part stored in Date does.
            if (other != null && other.GetType() == GetType()
                              && Hours == other.Hours
                              && Minutes == other.Minutes
                              && Seconds == other.Seconds
                              && Date.Equals(other.Date))
            {
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceTime);
        }

        public override int GetHashCode()
        {
            return new { Hours, Minutes, Seconds, Date }.GetHashCode();
        }
    }
}
