/*
 * Adds a Multisense chart recording rate to the shared DeviceMiscellaneous settings. Clone creates
 * a new instance that carries only that rate. Equals(object) and the overridden
 * Equals(DeviceMiscellaneous) both pass on to the typed Equals, which checks the exact runtime
 * type and that rate alone.
 */
using RemoteModel.Helpers;
using SenseNET;
using System;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceMiscellaneousMultisense : DeviceMiscellaneous, IEquatable<DeviceMiscellaneousMultisense>
    {
        private MultisenseChartRate _chartRecordingRate;
       
        public MultisenseChartRate ChartRecordingRate
        {
            get { return _chartRecordingRate; }
            set { SetProperty(ref _chartRecordingRate, value); }
        }

        public DeviceMiscellaneousMultisense() : base()
        {

        }

        public override object Clone()
        {
            return new DeviceMiscellaneousMultisense
            {
                ChartRecordingRate = this.ChartRecordingRate
            };
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceMiscellaneousMultisense);
        }

        public override bool Equals(DeviceMiscellaneous other)
        {
            return Equals(other as DeviceMiscellaneousMultisense);
        }

        public bool Equals(DeviceMiscellaneousMultisense other)
        {
            // An object of another DeviceMiscellaneous subclass reaches this point as null,
            // because the callers' cast fails for it, and so gives false.
            if (other != null && other.GetType() == this.GetType())
                if (other.ChartRecordingRate == this.ChartRecordingRate)
                    return true;

            return false;
        }

        /// <summary>
        /// The hash is inherited and does not use ChartRecordingRate.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
