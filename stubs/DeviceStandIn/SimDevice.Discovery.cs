// Device stand-in: what a device reports about itself (query V2/V3 identity, cluster membership, display passwords).
using SenseNET;

namespace DeviceStandIn
{
    public partial class SimDevice
    {
        public string FwVersion { get; set; }
        public string AuxFwVersion { get; set; }
        public string HwVersion { get; set; }
        public string SerialNumber { get; set; }
        public string DeviceText { get; set; }
        public string SNProtocolVersion { get; set; }
        public int NetworkRevision { get; set; }
        public byte Parent { get; set; }
        /// <summary>Listed in the head's cluster map (the display's cluster, the command module's network): every device but the head by default.</summary>
        public bool InCluster { get; set; }
        /// <summary>The display's lower access codes; its level-4 code is Bus.AccessCode.</summary>
        public int AccessCode2 { get; set; }
        public int AccessCode3 { get; set; }

        /// <summary>True for the Multisense types (they answer Query V3).</summary>
        public bool IsMultisense { get { return Type >= DeviceType.Detector; } }

        partial void InitDiscovery()
        {
            // The display starts at the one firmware the program upgrades (1.1.13); an upgrade sets the image's version.
            FwVersion = Type == DeviceType.Display ? "1.1.13" : "2.1." + Address;
            AuxFwVersion = "1.0";
            HwVersion = "B";
            SerialNumber = "SN" + ((int)Type).ToString("X2") + Address.ToString("D6");
            DeviceText = "Device " + Address.ToString("D3");
            SNProtocolVersion = "3.51";
            NetworkRevision = 1;
            Parent = Bus.Devices.Count > 0 ? Bus.Devices[0].Address : (byte)0;
            InCluster = Bus.Devices.Count > 0;
            AccessCode2 = 2222;
            AccessCode3 = 3333;
        }
    }
}
