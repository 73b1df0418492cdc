/*
 * Holds Telrovex flow settings, DetLevel and FaultDelay, together with a StratosNano pipe flow
 * rate, and gives them deep copy and value equality. Each wider Equals overload casts its argument
 * with as and passes it to the typed Equals. An argument of any other type therefore arrives as
 * null and yields false.
 */
using System;

namespace RemoteModel.Model
{
    /// <summary>
    /// Telrovex flow settings whose pipe flow rate is of the StratosNano kind. They are copied and
    /// compared as one unit.
    /// </summary>
    [Serializable]
    public class DeviceFlowStratosNano : DeviceFlowTelrovex, IEquatable<DeviceFlowStratosNano>
    {
        /// <summary>
        /// Held by reference. Clone replaces it with its own copy rather than sharing it with the
        /// source.
        /// </summary>
        private PipeFlowRateStratosNano _flowRate;
        public PipeFlowRateStratosNano FlowRate
        {
            get { return _flowRate; }
            set { SetProperty(ref _flowRate, value, "FlowRate"); }
        }

        public DeviceFlowStratosNano()
        {
        }
        
        /// <summary>
        /// FlowRate must be set, because its Clone is called here. DetLevel and FaultDelay are
        /// assigned directly.
        /// </summary>
        public override object Clone()
        {
            return new DeviceFlowStratosNano()
            {
                DetLevel = DetLevel,
                FaultDelay = FaultDelay,
                FlowRate = (PipeFlowRateStratosNano)FlowRate.Clone()
            };
        }

        /// <summary>
        /// The exact runtime types must match, so a subclass instance never equals one of this
        /// type. FlowRate is compared through its own Equals, so two separate but equal flow rate
        /// objects match.
        /// </summary>
        public bool Equals(DeviceFlowStratosNano other)
        {
            if (other != null && other.GetType() == GetType() &&
                other.DetLevel == DetLevel && other.FaultDelay == FaultDelay &&
                other.FlowRate.Equals(FlowRate))
                return true;
            return false;
        }

        public override bool Equals(DeviceFlow other)
        {
            return Equals(other as DeviceFlowStratosNano);
        }

        public override bool Equals(DeviceFlowTelrovex other)
        {
            return Equals(other as DeviceFlowStratosNano);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceFlowStratosNano);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
