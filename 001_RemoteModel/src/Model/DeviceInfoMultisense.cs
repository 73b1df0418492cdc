/*
 * Extends the common device info with Multisense values: AuxFWVersion, HWVersion, SerialNumber,
 * two protocol versions, BMS, NetworkRevisionNumber and IPAddress. Clone builds a standalone copy
 * field by field. Equals compares every field except DeviceAddress, and it compares strings with
 * string.Compare, so two nulls count as equal. The object and DeviceInfo overloads of Equals cast
 * with as and forward to the typed one, so any other type gives false.
 */
using System;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceInfoMultisense : DeviceInfo, IEquatable<DeviceInfoMultisense>
    {
        /// <summary>
        /// The string fields here may be null, and both Clone and Equals accept that case.
        /// </summary>
        private string _auxFWVersion;
        public string AuxFWVersion
        {
            get { return _auxFWVersion; }
            set { SetProperty(ref _auxFWVersion, value, "AuxFWVersion"); }
        }
        private string _hwVersion;
        public string HWVersion
        {
            get { return _hwVersion; }
            set { SetProperty(ref _hwVersion, value, "HWVersion"); }
        }
        private string _serialNumber;
        public string SerialNumber
        {
            get { return _serialNumber; }
            set { SetProperty(ref _serialNumber, value, "SerialNumber"); }
        }
        private string _snProtocolVersion;
        public string SNProtocolVersion
        {
            get { return _snProtocolVersion; }
            set { SetProperty(ref _snProtocolVersion, value, "SNProtocolVersion"); }
        }
        private string _pciProtocolVersion;
        public string PCIProtocolVersion
        {
            get { return _pciProtocolVersion; }
            set { SetProperty(ref _pciProtocolVersion, value, "PCIProtocolVersion"); }
        }
        private bool _bms;
        public bool BMS
        {
            get { return _bms; }
            set { SetProperty(ref _bms, value, "BMS"); }
        }
        /// <summary>
        /// A plain int that Clone copies and Equals compares by value.
        /// </summary>
        private int _networkRevisionNumber;
        public int NetworkRevisionNumber
        {
            get { return _networkRevisionNumber; }
            set { SetProperty(ref _networkRevisionNumber, value, "NetworkRevisionNumber"); }
        }
        private string _ipAddress;
        public string IPAddress
        {
            get { return _ipAddress; }
            set { SetProperty(ref _ipAddress, value, "IPAddress"); }
        }
        public DeviceInfoMultisense()
        {
        }

        /// <summary>
        /// Null strings stay null in the copy, so a clone equals its source. FwVersion is assigned
        /// directly. Since strings are immutable, later edits to either object replace the value
        /// and never alter the other's.
        /// </summary>
        public override object Clone()
        {
            // DeviceAddress is copied here but Equals leaves it out. A clone whose address is
            // later changed therefore still equals its source.
            return new DeviceInfoMultisense()
            {
                AuxFWVersion = AuxFWVersion != null ? string.Copy(AuxFWVersion) : null,
                HWVersion = HWVersion != null ? string.Copy(HWVersion) : null,
                SerialNumber = SerialNumber != null ? string.Copy(SerialNumber) : null,
                SNProtocolVersion = SNProtocolVersion != null ? string.Copy(SNProtocolVersion) : null,
                PCIProtocolVersion = PCIProtocolVersion != null ? string.Copy(PCIProtocolVersion) : null,
                DeviceAddress = DeviceAddress,
                DeviceText = DeviceText != null ? string.Copy(DeviceText) : null,
                DeviceType = DeviceType,
                FwVersion = FwVersion,
                Isolated = Isolated,
                Parent = Parent,
                BMS = BMS,
                NetworkRevisionNumber = NetworkRevisionNumber,
                IPAddress = IPAddress != null ? string.Copy(IPAddress) : null
            };
        }

        /// <summary>
        /// The as cast turns any non-Multisense argument into null, which the typed Equals rejects.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceInfoMultisense);
        }

        public override bool Equals(DeviceInfo other)
        {
            return Equals(other as DeviceInfoMultisense);
        }

        /// <summary>
        /// string.Compare treats two nulls as equal and sorts null before any string. Null and
        /// empty therefore differ, and "" against null gives false. Parent is compared with ==. The
        /// exact types must match, so a subclass never equals this type.
        /// </summary>
        public bool Equals(DeviceInfoMultisense other)
        {
            if (other != null && other.GetType() == GetType() &&
                string.Compare(other.AuxFWVersion, AuxFWVersion) == 0 &&
                string.Compare(other.DeviceText, DeviceText) == 0 && other.DeviceType == DeviceType &&
                string.Compare(other.FwVersion, FwVersion) == 0 &&
                string.Compare(other.HWVersion, HWVersion) == 0 && other.Isolated == Isolated &&
                other.Parent == Parent &&
                string.Compare(other.SerialNumber, SerialNumber) == 0 &&
                string.Compare(other.SNProtocolVersion, SNProtocolVersion) == 0 &&
                string.Compare(other.PCIProtocolVersion, PCIProtocolVersion) == 0 &&
                other.BMS == BMS && other.NetworkRevisionNumber == NetworkRevisionNumber &&
                string.Compare(other.IPAddress, IPAddress) == 0)
                return true;
            return false;
        }

        public override int GetHashCode()
        {
            // The strings are left out, because Equals compares them culture-sensitively.
            return new { DeviceType, Isolated, Parent, BMS, NetworkRevisionNumber }.GetHashCode();
        }
    }
}
