using System;
using System.Xml.Serialization;
using RemoteModel.Helpers;
using SenseNET;



namespace RemoteModel.Model
{
    /// <summary>
    /// Bus setup of an Telrovex system. It holds FACP or standalone mode, the common APIC address,
    /// the polling timeout and the looped-bus flag, plus the base bus device list and scan state.
    /// </summary>
    [Serializable]
    public class DeviceBusSetupTelrovex : DeviceBusSetup, IEquatable<DeviceBusSetupTelrovex>
    {
        #region Properties

        //-----------------------------------------------------------
        //  FACP or Standalone Mode - PCI Page 130, Address 55
        //----------------------------------------------------------- 
        private SenseNET.CMMode _cmMode;
        public SenseNET.CMMode CMMode
        {
            get { return _cmMode; }
            set { SetProperty(ref _cmMode, value); }
        }

        //-----------------------------------------------------------
        //  Common APIC Address - PCI Page 130, Address 51
        //----------------------------------------------------------- 
        private byte _apicAddress;
        public byte APICAddress
        {
            get { return _apicAddress; }
            set { SetProperty(ref _apicAddress, value); }
        }

        //-----------------------------------------------------------
        //  Polling Timeout
        //----------------------------------------------------------- 
        private int _pollTimeout;
        public int PollTimeout
        {
            get { return _pollTimeout; }
            set { SetProperty(ref _pollTimeout, value); }
        }

        //-----------------------------------------------------------
        //  Looped Bus
        //----------------------------------------------------------- 
        private bool _loopedBus;
        public bool LoopedBus
        {
            get { return _loopedBus; }
            set { SetProperty(ref _loopedBus, value); }
        }
        #endregion


        //-----------------------------------------------------------

        #region Constructor
        public DeviceBusSetupTelrovex()
            : base() { }
        #endregion

        //-----------------------------------------------------------

        #region Clone

        /// <summary>
        /// Creates a deep copy of this object.
        /// </summary>
        /// <returns>The cloned object.</returns>
        public override object Clone()
        {
            DeviceBusSetupTelrovex res = new DeviceBusSetupTelrovex();

            res.PollTimeout = this.PollTimeout;
            res.LoopedBus = this.LoopedBus;
            // BusDevices gets a new array filled element by element, so toggling a device in the
            // copy leaves the original array untouched. A null BusDevices throws
            // NullReferenceException here.
            res.BusDevices = new bool[this.BusDevices.Length];
            for (int i = 0; i < this.BusDevices.Length; i++)
            {
                res.BusDevices[i] = this.BusDevices[i];
            }
            // Detectors is assigned as is, not copied element by element.
            res.Detectors = this.Detectors;
            // Scan state is copied too, so a clone taken during a scan reports the same progress
            // and scanning flag.
            res.ScanProgress = this.ScanProgress;
            res.IsScanning = this.IsScanning;
            res.CMMode = this.CMMode;
            res.APICAddress = this.APICAddress;

            return res;
        }
        #endregion Clone

        //-----------------------------------------------------------
        #region Equals

        public bool Equals(DeviceBusSetupTelrovex other)
        {
            // Scan progress and scanning state are compared alongside the settings, so a running
            // scan alone can make two setups unequal.
            if (other != null
                    && (other.GetType() == this.GetType())
                    && (other.CMMode == this.CMMode)
                    && (other.APICAddress == this.APICAddress)
                    && (other.PollTimeout == this.PollTimeout)
                    && (other.LoopedBus == this.LoopedBus)
                    && (other.ScanProgress == this.ScanProgress)
                    && (other.Detectors == this.Detectors)
                    && (other.IsScanning == this.IsScanning)
                )
            {
                // The loop runs over this object's BusDevices length, so other.BusDevices must be
                // at least that long or IndexOutOfRangeException is thrown. The array is checked
                // only after all scalar members match.
                for (int i = 0; i < BusDevices.Length; i++)
                {
                    if (BusDevices[i] != other.BusDevices[i])
                        return false;
                }
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as DeviceBusSetupTelrovex);
        }
        /// <summary>
        /// Equals method. Another overload so we can track the exact type of the change
        /// </summary>
        public override bool Equals(DeviceBusSetup other)
        {
            return this.Equals(other as DeviceBusSetupTelrovex);
        }
        /// <summary>
        /// GetHashCode implemented to eliminate compiler warning CS0659
        /// </summary>
        /// <returns>Default base hashcode</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
        //-----------------------------------------------------------

    }
}
