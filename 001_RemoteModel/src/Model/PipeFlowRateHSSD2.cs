/*
 * Adds an EnableSensor flag to a Telrovex pipe flow rate, and makes FlowRate, the two limits and
 * the flag copyable and comparable by value. Each Equals overload for a wider type casts with as
 * and forwards to the typed Equals, so any other type gives false.
 */
using System;

namespace RemoteModel.Model
{
    /// <summary>
    /// Telrovex pipe flow rate plus a sensor enable flag. FlowRate and both limits come from the
    /// base class.
    /// </summary>
    [Serializable]
    public class PipeFlowRateHSSD2 :
        PipeFlowRateTelrovex, IEquatable<PipeFlowRateHSSD2>
    {
        private bool _enableSensor;

        public bool EnableSensor
        {
            get { return _enableSensor; }
            set { SetProperty(ref _enableSensor, value, "EnableSensor"); }
        }

        public PipeFlowRateHSSD2()
        { 
        }

        /// <summary>
        /// Copies all four values into a new instance, so the copy shares none of the state set
        /// here.
        /// </summary>
        public override object Clone()
        {
            return new PipeFlowRateHSSD2()
            {
                FlowRate = FlowRate,
                EnableSensor = EnableSensor,
                FlowHighLimit = FlowHighLimit,
                FlowLowLimit = FlowLowLimit
            };
        }

        /// <summary>
        /// All four values and the exact type must match. A PipeFlowRateOther with the same values
        /// is therefore not equal.
        /// </summary>
        public bool Equals(PipeFlowRateHSSD2 other)
        {
            if (other != null && other.GetType() == GetType() &&
                other.FlowRate == FlowRate && other.FlowHighLimit == FlowHighLimit &&
                other.FlowLowLimit == FlowLowLimit && other.EnableSensor == EnableSensor)
                return true;
            return false;
        }

        public override bool Equals(PipeFlowRate other)
        {
            return Equals(other as PipeFlowRateHSSD2);
        }

        public override bool Equals(PipeFlowRateTelrovex other)
        {
            return Equals(other as PipeFlowRateHSSD2);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PipeFlowRateHSSD2);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
