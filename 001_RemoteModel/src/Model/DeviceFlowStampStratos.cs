/*
 * Adds one PipeFlowRateStampStratos to the inherited DetLevel and FaultDelay, with a copy and a
 * value comparison over those three values.
 */
using System;
using RemoteModel.Helpers;
using SenseNET;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceFlowStampStratos : DeviceFlowTelrovex, IEquatable<DeviceFlowStampStratos>
    {
        public PipeFlowRateStampStratos FlowRate { get { return _flowRate; } set { SetProperty(ref _flowRate, value); } }
        private PipeFlowRateStampStratos _flowRate;

        public DeviceFlowStampStratos()
        {
        }

        public override object Clone()
        {
            // Cloning FlowRate, rather than assigning it, keeps the copy from sharing the pipe
            // object with its source.
            return new DeviceFlowStampStratos
            {
                DetLevel = DetLevel,
                FaultDelay = FaultDelay,
                FlowRate = (PipeFlowRateStampStratos)FlowRate.Clone()
            };
        }

        public bool Equals(DeviceFlowStampStratos other)
        {
            if (other != null && other.GetType() == GetType())
            {
                // The scalar fields are checked first; the pipe comparison then runs
                // PipeFlowRateStampStratos.Equals on the other object's pipe.
                if (other.DetLevel != DetLevel || other.FaultDelay != FaultDelay || !other.FlowRate.Equals(FlowRate))
                    return false;

                return true;
            }
            return false;
        }

        public override bool Equals(DeviceFlow other)
        {
            return Equals(other as DeviceFlowStampStratos);
        }

        /// <summary>
        /// Calls made through DeviceFlow or DeviceFlowTelrovex references are routed here, so those
        /// comparisons also include the pipe.
        /// </summary>
        public override bool Equals(DeviceFlowTelrovex other)
        {
            return Equals(other as DeviceFlowStampStratos);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceFlowStampStratos);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
