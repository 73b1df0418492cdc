/*
 * Extends the bus setup model with a looped-bus flag and a 16-byte cluster table, and adds deep
 * copying and value equality. Clone and Equals both go through the inherited BusDevices array and
 * ClusterDevices element by element, and Clone builds new arrays so a copy never shares one with
 * its source. Every Equals overload leads into the typed one, which also requires the exact same
 * runtime type.
 */
using System;
using RemoteModel.Helpers;

namespace RemoteModel.Model
{
    /// <summary>
    /// XmlInclude lets the XML serializer write and read the CMD subclass where this type is
    /// declared.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(DeviceBusSetupMultisenseCMD))]
    public class DeviceBusSetupMultisense : DeviceBusSetup, IEquatable<DeviceBusSetupMultisense>
    {
        /// <summary>
        /// Backing store for ClusterDevices. The constructor fills it with 16 zeros, and XML
        /// serialization skips the property, so a deserialized object keeps those zeros.
        /// </summary>
        private byte[] _clusterDevices;
        public bool SNPlusLoopedBus { get { return _snplusLoopedBus; } set { SetProperty(ref _snplusLoopedBus, value); } }
        private bool _snplusLoopedBus;//Security/SNplus setting for POINT system bus [Point dev IDs 1-128]

        [System.Xml.Serialization.XmlIgnore]
        public byte[] ClusterDevices { get { return _clusterDevices; } set { SetProperty(ref _clusterDevices, value); } }//Devices making up a cluster for fire zones

        public DeviceBusSetupMultisense()
        {
            ClusterDevices = new byte[16];
        }

        public override object Clone()
        {
            DeviceBusSetupMultisense clone = new DeviceBusSetupMultisense();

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

            //16 byte
            clone.ClusterDevices = new byte[ClusterDevices.Length];
            for (int i = 0; i < ClusterDevices.Length; i++)
                clone.ClusterDevices[i] = ClusterDevices[i];

            return clone;
        }

        public bool Equals(DeviceBusSetupMultisense other)
        {
            // The GetType test rejects a DeviceBusSetupMultisenseCMD passed in as this type, so a
            // base instance and a derived instance are never equal, even when their shared fields
            // match.
            if (other != null && other.GetType() == GetType())
            {
                if (other.SNPlusLoopedBus != SNPlusLoopedBus
                    || other.Detectors != Detectors
                    || other.ScanProgress != ScanProgress
                    || other.IsScanning != IsScanning
                    )
                    return false;
                // Both arrays are compared position by position, but only after the scalar fields
                // have matched.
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
            return Equals(obj as DeviceBusSetupMultisense);
        }

        /// <summary>
        /// Routes comparisons made through a DeviceBusSetup reference to the typed Equals. Any
        /// other setup type becomes null and gives false.
        /// </summary>
        public override bool Equals(DeviceBusSetup other)
        {
            return Equals(other as DeviceBusSetupMultisense);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

}
