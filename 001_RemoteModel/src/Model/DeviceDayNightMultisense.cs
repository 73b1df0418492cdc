/*
 * Adds working day and night start hours to the day/night model, copying all four hours in Clone
 * and comparing all four in Equals.
 */
using System;
using RemoteModel.Helpers;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceDayNightMultisense : DeviceDayNight, IEquatable<DeviceDayNightMultisense>
    {
        public byte DayStartWorking { get { return _dayStartWorking; } set { SetProperty(ref _dayStartWorking, value); } }
        private byte _dayStartWorking;
        public byte NightStartWorking { get { return _nightStartWorking; } set { SetProperty(ref _nightStartWorking, value); } }
        private byte _nightStartWorking;

        public DeviceDayNightMultisense ()
        {
        }

        public override object Clone()
        {
            // Creating the derived type here, rather than calling the base Clone, keeps the copy's
            // runtime type so that it can equal its source.
            var clone = new DeviceDayNightMultisense();
            clone.DayStart = DayStart;
            clone.NightStart = NightStart;
            clone.DayStartWorking = DayStartWorking;
            clone.NightStartWorking = NightStartWorking;

            return clone;
        }

        public bool Equals(DeviceDayNightMultisense other)
        {
            // Because of the exact-type check, a plain DeviceDayNight and a multisense one with
            // the same DayStart and NightStart are unequal.
            if (other != null && other.GetType() == GetType())
            {
                if (other.DayStart != DayStart
                    || other.NightStart != NightStart
                    || other.DayStartWorking != DayStartWorking
                    || other.NightStartWorking != NightStartWorking
                    )
                    return false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Overrides the base virtual Equals so that comparing through a DeviceDayNight reference
        /// still checks the two working hours. An argument that is not multisense becomes null and
        /// gives false.
        /// </summary>
        public override bool Equals(DeviceDayNight other)
        {
            return Equals(other as DeviceDayNightMultisense);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceDayNightMultisense);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
