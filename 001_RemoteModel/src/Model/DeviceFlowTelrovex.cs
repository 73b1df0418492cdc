/*
 * Holds Telrovex-family flow settings: three values stored behind properties that write through
 * SetProperty, with high and low limits both fixed at 0–99. Cloning and equality are left to
 * concrete subclasses.
 */
using RemoteModel.Helpers;
using System;
using System.Xml.Serialization;

namespace RemoteModel.Model
{
    [Serializable]
    public abstract class DeviceFlowTelrovex : DeviceFlow, IEquatable<DeviceFlowTelrovex>
    {
        /// <summary>
        /// These backing fields are written only through SetProperty in the properties below.
        /// </summary>
        private int _detLevel;
        private int _faultDelay;
        private bool _flowSetup;
        
        public int DetLevel
        {
            get { return _detLevel; }
            set { SetProperty(ref _detLevel, value); }
        }

        public int FaultDelay
        {
            get { return _faultDelay; }
            set { SetProperty(ref _faultDelay, value); }
        }

        public bool FlowSetup
        {
            get { return _flowSetup; }
            set { SetProperty(ref _flowSetup, value); }
        }
        
        public override byte MinHigh { get { return 0; } }
        public override byte MaxHigh { get { return 99; } }
        public override byte MinLow { get { return 0; } }
        public override byte MaxLow { get { return 99; } }

        /// <summary>
        /// Re-declared abstract so each concrete Telrovex subtype must supply its own copy.
        /// </summary>
        public abstract override object Clone();
        
        /// <summary>
        /// Typed overload beside the inherited DeviceFlow.Equals, which also stays abstract for
        /// subclasses to implement.
        /// </summary>
        public abstract bool Equals(DeviceFlowTelrovex other);

    }
}
