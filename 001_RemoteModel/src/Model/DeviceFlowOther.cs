/*
 * A DeviceFlowTelrovex flow model with one PipeFlowRateOther, a FlowSetup flag and an integer
 * aspirator speed, with a copy and field-by-field equality.
 */
using System;
using RemoteModel.Helpers;
using SenseNET;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceFlowOther : DeviceFlowTelrovex, IEquatable<DeviceFlowOther>
    {
        public PipeFlowRateOther FlowRate { get { return _flowRate; } set { SetProperty(ref _flowRate, value); } }
        private PipeFlowRateOther _flowRate;

        public bool FlowSetup { get { return _flowSetup; } set { SetProperty(ref _flowSetup, value); } }
        private bool _flowSetup;

        public int AspiratorSpeed { get { return _aspiratorSpeed; } set { SetProperty(ref _aspiratorSpeed, value); } }
        private int _aspiratorSpeed;

        public DeviceFlowOther()
        {
        }

        public override object Clone()
        {
            // The object initializer also sets the inherited DetLevel and FaultDelay, and clones
            // FlowRate so the copy holds its own pipe object.
            return new DeviceFlowOther
            {
                AspiratorSpeed = AspiratorSpeed,
                DetLevel = DetLevel,
                FlowSetup = FlowSetup,
                FaultDelay = FaultDelay,
                FlowRate = (PipeFlowRateOther)FlowRate.Clone()
            };
        }

        public bool Equals(DeviceFlowOther other)
        {
            // The exact runtime type is required, so a different DeviceFlowTelrovex subtype with
            // matching shared fields is unequal.
            if (other != null && other.GetType() == GetType())
            {
                // FlowRate equality is decided by PipeFlowRateOther.Equals, called on the other
                // object's pipe.
                if (other.AspiratorSpeed != AspiratorSpeed || other.DetLevel != DetLevel || other.FlowSetup != FlowSetup || other.FaultDelay != FaultDelay || !other.FlowRate.Equals(FlowRate))
                    return false;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Both base-typed overloads narrow to this type, so a comparison through DeviceFlow or
        /// DeviceFlowTelrovex still checks AspiratorSpeed, FlowSetup and the pipe.
        /// </summary>
        public override bool Equals(DeviceFlow other)
        {
            return Equals(other as DeviceFlowOther);
        }

        public override bool Equals(DeviceFlowTelrovex other)
        {
            return Equals(other as DeviceFlowOther);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceFlowOther);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
