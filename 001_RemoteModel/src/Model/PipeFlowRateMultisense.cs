/*
 * A Multisense pipe flow rate that holds only the two flow limits of PipeFlowRate, with copy and
 * equality over just those limits. The object and PipeFlowRate overloads of Equals cast with as
 * and forward to the typed one.
 */
using System;

namespace RemoteModel.Model
{
    [Serializable]
    public class PipeFlowRateMultisense : PipeFlowRate,
        IEquatable<PipeFlowRateMultisense>
    {
        public PipeFlowRateMultisense()
        {
        }

        public override object Clone()
        {
            return new PipeFlowRateMultisense()
            {
                FlowHighLimit = FlowHighLimit,
                FlowLowLimit = FlowLowLimit
            };
        }

        /// <summary>
        /// There is no FlowRate value here, so two instances with the same high and low limits are
        /// equal.
        /// </summary>
        public bool Equals(PipeFlowRateMultisense other)
        {
            if (other != null && other.GetType() == GetType() &&
                other.FlowHighLimit == FlowHighLimit && other.FlowLowLimit == FlowLowLimit)
                return true;
            return false;
        }

        public override bool Equals(PipeFlowRate other)
        {
            return Equals(other as PipeFlowRateMultisense);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PipeFlowRateMultisense);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
