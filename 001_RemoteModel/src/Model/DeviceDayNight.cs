using System;
using System.Xml;
using RemoteModel.Helpers;

namespace RemoteModel.Model
{
    /// <summary>
    /// Daynight model for V5.4.
    /// </summary>
    /// v5.4
    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(DeviceDayNightMultisense))]
    public class DeviceDayNight : BindableBase, ICloneable, IEquatable<DeviceDayNight>
    {
        /// <summary>
        /// Value of the day start time in hour.
        /// </summary>
        public byte DayStart { get { return _dayStart; } set { SetProperty(ref _dayStart, value); } }
        /// <summary>
        /// Neither setter clamps to MinStart..MaxStart (0 to 23). A value such as 30 is stored as
        /// given; only bound controls use the limits.
        /// </summary>
        private byte _dayStart;

        /// <summary>
        /// Value of the night start time in hour.
        /// </summary>
        public byte NightStart { get { return _nightStart; } set { SetProperty(ref _nightStart, value); } }
        private byte _nightStart;

        //These constants are for the xaml file to use.
        public byte MinStart { get { return 0; } }
        public byte MaxStart { get { return 23; } }

        /// <summary>
        /// Construct a DeviceDayNight object.
        /// </summary>
        public DeviceDayNight()
        {
        }

        /// <summary>
        /// Provide a clone for this object.
        /// </summary>
        /// <returns>A clone of this object</returns>
        public virtual object Clone()
        {
            // Clone always creates the base type, so subclasses must override it to keep their own
            // type and extra fields.
            var clone = new DeviceDayNight();
            clone.DayStart = DayStart;
            clone.NightStart = NightStart;

            return clone;
        }

        public virtual bool Equals(DeviceDayNight other)
        {
            // Types must match exactly, so a base instance never equals a Multisense subclass,
            // even when the hours are the same.
            if (other != null && other.GetType() == GetType())
            {
                if (other.DayStart != DayStart
                    || other.NightStart != NightStart
                    )
                    return false;
                return true;
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceDayNight);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
