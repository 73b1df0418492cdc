/*
 * Holds the Nano variant of the Telrovex miscellaneous settings: a separator condition byte and a
 * Nano chart recording rate. Clone copies both into a new instance. Every Equals overload ends in
 * the typed Equals, which requires the exact runtime type and both values equal.
 */
using RemoteModel.Helpers;
using SenseNET;
using System;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceMiscellaneousTelrovexNano : DeviceMiscellaneous, IEquatable<DeviceMiscellaneousTelrovexNano>
    {

        private byte _separatorCondition;
        private NanoChartRate _chartRecordingRate;

        public byte SeparatorCondition
        {
            get { return _separatorCondition; }
            set { SetProperty(ref _separatorCondition, value); }
        }

        public NanoChartRate ChartRecordingRate
        {
            get { return _chartRecordingRate; }
            set { SetProperty(ref _chartRecordingRate, value); }
        }

        public DeviceMiscellaneousTelrovexNano() : base()
        {

        }

        /// <summary>
        /// The new object is built through the two setters only; its result is typed as object and
        /// must be cast back.
        /// </summary>
        public override object Clone()
        {
            return new DeviceMiscellaneousTelrovexNano
            {
                ChartRecordingRate = this.ChartRecordingRate,
                SeparatorCondition = this.SeparatorCondition,
            };
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceMiscellaneousTelrovexNano);
        }

        /// <summary>
        /// A DeviceMiscellaneousTelrovex argument casts to null here, so the full and Nano Telrovex
        /// variants never compare equal, even when their same-named values match.
        /// </summary>
        public override bool Equals(DeviceMiscellaneous other)
        {
            return Equals(other as DeviceMiscellaneousTelrovexNano);
        }

        public bool Equals(DeviceMiscellaneousTelrovexNano other)
        {
            if (other != null && other.GetType() == this.GetType())
                if (other.ChartRecordingRate == this.ChartRecordingRate &&
                    other.SeparatorCondition == this.SeparatorCondition
                    )
                    return true;

            return false;
        }

        /// <summary>
        /// Hashing is inherited from the base class.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
