/*
 * Abstract bus configuration for a device: a flag per bus address, a detector count, fixed limits
 * for poll timeouts and addresses, and scan progress state. The flag array and the scan state are
 * marked XmlIgnore, so of these only the detector count is written to XML. Subclasses supply
 * cloning and equality.
 */
using System;
using System.Xml.Serialization;
using RemoteModel.Helpers;

namespace RemoteModel.Model
{
    [Serializable]
    [XmlInclude(typeof(DeviceBusSetupTelrovex))]
    [XmlInclude(typeof(DeviceBusSetupMultisense))]
    public abstract class DeviceBusSetup : BindableBase, ICloneable, IEquatable<DeviceBusSetup>
    {
        #region Class Members
        private bool[] _busDevices;
        private byte _detectors;
        private int _scanProgress;
        private bool _isScanning;
        /// <summary>
        /// Static, so one value is shared by every instance and subclass; its setter assigns the
        /// field directly rather than going through SetProperty.
        /// </summary>
        private static bool _isClusterScanEnable;


        public abstract object Clone();
        public abstract bool Equals(DeviceBusSetup other);
        #endregion Class Members

        #region Class Constructor
        public DeviceBusSetup()
        {
            // The 128 entries match the 0 through 127 range given by MinAPICAdd and MaxAPICAdd.
            BusDevices = new bool[128];
        }
        #endregion Class Constructor

        #region Class Properties
        /// <summary>
        /// These limits are get-only, so XmlSerializer does not write them. The minimum here (64)
        /// differs from MinPollTimeout (48), while both maximums are 992.
        /// </summary>
        public int MinPollTimeoutMS { get { return 64; } }
        public int MaxPollTimeoutMS { get { return 992; } }
        public int MinPollTimeout { get { return 48; } }
        public int MaxPollTimeout { get { return 992; } }
        public int MinAPICAdd { get { return 0; } }
        public int MaxAPICAdd { get { return 127; } }
        [XmlIgnore]
        public bool[] BusDevices
        {
            get { return _busDevices; }
            set { SetProperty(ref _busDevices, value); }
        }

        public byte Detectors
        {
            get { return _detectors; }
            set { SetProperty(ref _detectors, value); }
        }
        [XmlIgnore]
        public int ScanProgress
        {
            get { return _scanProgress; }
            set { SetProperty(ref _scanProgress, value); }
        }
        [XmlIgnore]
        public bool IsScanning
        {
            get { return _isScanning; }
            set { SetProperty(ref _isScanning, value); }
        }
        [XmlIgnore]
        public static bool IsClusterScanEnable
        {
            get { return _isClusterScanEnable; }
            set { _isClusterScanEnable = value; }
        }
        #endregion Class Properties
    }
}
