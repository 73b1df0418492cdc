/*
 * Gives a StampStratos pipe flow rate copying and value equality over FlowRate and its two limits.
 * The wider Equals overloads cast with as and forward to the typed one, so other types give false.
 */
using System;

namespace RemoteModel.Model
{
    /// <summary>
    /// Telrovex pipe flow rate with FlowRate and both limits but no sensor flag.
    /// </summary>
    [Serializable]
    public class PipeFlowRateStampStratos : PipeFlowRateTelrovex,
        IEquatable<PipeFlowRateStampStratos>
    {
        public PipeFlowRateStampStratos()
        { }

        public override object Clone()
        {
            return new PipeFlowRateStampStratos()
            {
                FlowRate = FlowRate,
                FlowHighLimit = FlowHighLimit,
                FlowLowLimit = FlowLowLimit
            };
        }

        /// <summary>
        /// Matches only the same exact type, so a PipeFlowRateStratosNano with equal values is not
        /// equal.
        /// </summary>
        public bool Equals(PipeFlowRateStampStratos other)
        {
            if (other != null && other.GetType() == GetType() &&
                other.FlowRate == FlowRate && other.FlowHighLimit == FlowHighLimit &&
                other.FlowLowLimit == FlowLowLimit )
                return true;
            return false;
        }

        public override bool Equals(PipeFlowRate other)
        {
            return Equals(other as PipeFlowRateStampStratos);
        }

        public override bool Equals(PipeFlowRateTelrovex other)
        {
            return Equals(other as PipeFlowRateStampStratos);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PipeFlowRateStampStratos);
        }

        /// <summary>
        /// Hashes the three values that Equals compares, so instances whose FlowRate, FlowHighLimit
        /// and FlowLowLimit all match give one hash.
        /// </summary>
        public override int GetHashCode()
        {
            return new { FlowRate, FlowHighLimit, FlowLowLimit }.GetHashCode();
        }
    }
}
