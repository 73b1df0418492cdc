/*
 * Adds a polling timeout, a second looped-bus flag, legacy time sync and the SecondaryCM flag to
 * the multisense bus setup, with its own deep copy and value equality. Clone builds a fresh CMD
 * instance and copies every inherited and added field itself rather than calling the base Clone,
 * rebuilding BusDevices and ClusterDevices as new arrays. All Equals overloads, including the ones
 * taking object and DeviceBusSetup, reach the typed Equals, which needs the exact same runtime
 * type.
 */
using System;
using RemoteModel.Helpers;

namespace RemoteModel.Model
{
	[Serializable]
    public class DeviceBusSetupMultisenseCMD : DeviceBusSetupMultisense, IEquatable<DeviceBusSetupMultisenseCMD>
	{
        public int PollTimeout { get { return _pollTimeout; } set { SetProperty(ref _pollTimeout, value); } }
        private int _pollTimeout;
        public bool LoopedBus { get { return _loopedBus; } set { SetProperty(ref _loopedBus, value); } }
        private bool _loopedBus;//Security/SNplus setting for POINT system bus [Point dev IDs 1-128]
        public bool LegacyTimeSync { get { return _legacyTimeSync; } set { SetProperty(ref _legacyTimeSync, value); } }
        private bool _legacyTimeSync;
        public bool SecondaryCM { get { return _secondaryCM; } set { SetProperty(ref _secondaryCM, value); } }
        private bool _secondaryCM;
        
		/// <summary>
		/// Leaves all added fields at their defaults (0 and false). The base constructor still runs
		/// first and allocates the 16-byte ClusterDevices.
		/// </summary>
		public DeviceBusSetupMultisenseCMD()
		{
		}

        public override object Clone()
        {
            // The base constructor's 16-byte ClusterDevices for this new object is replaced below
            // by an array sized from this instance.
            DeviceBusSetupMultisenseCMD clone = new DeviceBusSetupMultisenseCMD();

            //4 Byte
            clone.PollTimeout = PollTimeout;

            //1 Byte
            clone.LoopedBus = LoopedBus;

            //5 Byte
            clone.BusDevices = new bool[BusDevices.Length];
            for (int i = 0; i < BusDevices.Length; i++)
                clone.BusDevices[i] = BusDevices[i];

            //2 Byte
            clone.Detectors = Detectors;
            clone.ScanProgress = ScanProgress;

            //1 Byte
            clone.IsScanning = IsScanning;
            clone.SNPlusLoopedBus = SNPlusLoopedBus;
            clone.LegacyTimeSync = LegacyTimeSync;
            clone.SecondaryCM = SecondaryCM;

            //16 byte
            clone.ClusterDevices = new byte[ClusterDevices.Length];
            for (int i = 0; i < ClusterDevices.Length; i++)
                clone.ClusterDevices[i] = ClusterDevices[i];

            return clone;
        }

        public bool Equals(DeviceBusSetupMultisenseCMD other)
        {
            // A plain DeviceBusSetupMultisense fails this check, so a CMD never equals its base
            // type. LoopedBus and SNPlusLoopedBus are compared as separate fields.
            if (other != null && other.GetType() == GetType())
            {
                if (other.SNPlusLoopedBus != SNPlusLoopedBus
                    || other.LegacyTimeSync != LegacyTimeSync
                    || other.SecondaryCM != SecondaryCM
                    || other.PollTimeout != PollTimeout
                    || other.Detectors != Detectors
                    || other.ScanProgress != ScanProgress
                    || other.LoopedBus != LoopedBus
                    || other.IsScanning != IsScanning
                    )
                    return false;
                for (int i = 0; i < BusDevices.Length; i++)
                    if (BusDevices[i] != other.BusDevices[i])
                        return false;
                for (int i = 0; i < ClusterDevices.Length; i++)
                    if (ClusterDevices[i] != other.ClusterDevices[i])
                        return false;
                return true;
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceBusSetupMultisenseCMD);
        }

        /// <summary>
        /// Calls through a DeviceBusSetup reference reach here by virtual dispatch, so a base-typed
        /// comparison still checks the CMD-only fields.
        /// </summary>
        public override bool Equals(DeviceBusSetup other)
        {
            return Equals(other as DeviceBusSetupMultisenseCMD);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
	}

}
