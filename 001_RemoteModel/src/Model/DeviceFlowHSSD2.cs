/*
 * Extends the DeviceFlowTelrovex flow model with an aspirator speed, a FlowSetup flag and a list
 * of per-pipe flow rates, and derives a sensor-enable bit mask from that list. EnableSensorMask
 * reads the pipes when exactly four are present and otherwise falls back to a stored value. Clone
 * deep-copies the pipes, and Equals compares them in order along with the scalar fields.
 */
using System;
using System.Collections.ObjectModel;
using RemoteModel.Helpers;
using SenseNET;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceFlowHSSD2 : DeviceFlowTelrovex, IEquatable<DeviceFlowHSSD2>
    {
        public bool FlowSetup { get { return _flowSetup; } set { SetProperty(ref _flowSetup, value); } }
        private bool _flowSetup;

        public Collection<PipeFlowRateHSSD2> FlowRate { get { return _flowRate; } set { SetProperty(ref _flowRate, value); } }
        private Collection<PipeFlowRateHSSD2> _flowRate;

        public byte AspiratorSpeed { get { return _aspiratorSpeed; } set { SetProperty(ref _aspiratorSpeed, value); } }
        private byte _aspiratorSpeed;

        public int EnableSensorMask

        {
            get
            {
                // With exactly four pipes the mask is rebuilt from them and the stored value is
                // ignored. Any other count, including zero, returns the last value set.
                if (FlowRate.Count == 4)
                {
                    int value = 0;
                    for (int i = 0; i < 4; i++)
                    {
                        if (FlowRate[i].EnableSensor)
                        {
                            // Pipe i sets bit i; for example, with pipes 0 and 2 enabled the mask
                            // is 1 | 4 = 5.
                            value |= (1 << i);
                        }
                    }
                    return value;
                }
                return _enableSensorMask;
            }
            set { SetProperty(ref _enableSensorMask, value); }
        }
        private int _enableSensorMask;

        public DeviceFlowHSSD2()
        {
            // Starts with an empty pipe list, so the mask getter returns the stored value until
            // four pipes are added.
            FlowRate = new Collection<PipeFlowRateHSSD2>();
        }

        public override object Clone()
        {
            var clone = new DeviceFlowHSSD2();
            clone.AspiratorSpeed = AspiratorSpeed;
            clone.DetLevel = DetLevel;
            clone.FlowSetup = FlowSetup;
            clone.FaultDelay = FaultDelay;
            // The mask is copied before the pipes, so the clone stores the source's mask. Once its
            // four pipes are added, the getter recomputes the mask from them instead.
            clone.EnableSensorMask = EnableSensorMask;
            foreach (PipeFlowRateHSSD2 pipe in FlowRate)
                clone.FlowRate.Add((PipeFlowRateHSSD2)pipe.Clone());
            return clone;
        }

        public bool Equals(DeviceFlowHSSD2 other)
        {
            if (other != null && other.GetType() == GetType())
            {
                // EnableSensorMask is read through its getter on both sides, so when there are
                // four pipes this compares the derived masks.
                if (other.AspiratorSpeed != AspiratorSpeed
                    || other.DetLevel != DetLevel
                    || other.FlowSetup != FlowSetup
                    || other.FaultDelay != FaultDelay
                    || other.EnableSensorMask != EnableSensorMask
                    || other.FlowRate.Count != FlowRate.Count
                    )
                    return false;
                // Both hold the same number of pipes here, and they are compared by position.
                for (int i = 0; i < FlowRate.Count; i++)
                    if (!other.FlowRate[i].Equals(FlowRate[i]))
                        return false;
                return true;
            }
            return false;
        }

        public override bool Equals(DeviceFlow other)
        {
            return Equals(other as DeviceFlowHSSD2);
        }

        public override bool Equals(DeviceFlowTelrovex other)
        {
            return Equals(other as DeviceFlowHSSD2);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceFlowHSSD2);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
