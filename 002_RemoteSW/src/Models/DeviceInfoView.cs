using SenseNET;

namespace RemoteSW.Models
{
    /// <summary>
    /// One bus address in the main window's device list. IsFound is false for an address with no
    /// device read yet; Parent is the command module's address ("007") or the text for none.
    /// </summary>
    public class DeviceInfoView
    {
        public byte DeviceAddress { get; set; }
        public bool IsFound { get; set; }
        public string DeviceText { get; set; }
        public DeviceType DeviceType { get; set; }
        public string FwVersion { get; set; }
        public string Parent { get; set; }
    }
}
