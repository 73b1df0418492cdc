/*
 * Extends the common device info with Telrovex runtime hours and a watchdog count, and derives the
 * input numbers a device offers from its DeviceType. Clone assigns each field directly. Equals
 * compares every field except DeviceAddress. The object and DeviceInfo overloads cast with as and
 * forward to the typed Equals, so a different type gives false.
 */
using System;
using System.Collections.Generic;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceInfoTelrovex : DeviceInfo, IEquatable<DeviceInfoTelrovex>
    {
        private int _runtimeHours;
        public int RuntimeHours
        {
            get { return _runtimeHours; }
            set { SetProperty(ref _runtimeHours, value, "RuntimeHours"); }
        }

        private int _watchdogCount;

        public int WatchdogCount
        {
            get { return _watchdogCount; }
            set { SetProperty(ref _watchdogCount, value, "WatchdogCount"); }
        }
        
        /// <summary>
        /// Computed from DeviceType and kept out of XML because it has no stored value. Each read
        /// builds a new list, so any edits made to the returned list are lost.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<byte> InputsList
        {
            get
            {
                // The five Detect variants get three inputs, so Detect_3GUI gives {1, 2, 3}. Any
                // other DeviceType gets six, {1, 2, 3, 4, 5, 6}.
                if (DeviceType == SenseNET.DeviceType.Detect ||
                    DeviceType == SenseNET.DeviceType.Detect_3GUI ||
                    DeviceType == SenseNET.DeviceType.Detect_3GUI_REMOTE ||
                    DeviceType == SenseNET.DeviceType.Detect_3GUI_HE ||
                    DeviceType == SenseNET.DeviceType.Detect_3GUI_HE_LTD)
                {
                    return new List<byte> { 1, 2, 3 };
                }
                return new List<byte> { 1, 2, 3, 4, 5, 6 };
            }
        }

        public DeviceInfoTelrovex()
        {
        }

        public override object Clone()
        {
            return new DeviceInfoTelrovex()
            {
                RuntimeHours = RuntimeHours,
                WatchdogCount = WatchdogCount,
                DeviceAddress = DeviceAddress,
                DeviceText = DeviceText,
                DeviceType = DeviceType,
                FwVersion = FwVersion,
                Isolated = Isolated,
                Parent = Parent,
            };
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceInfoTelrovex);
        }

        public override bool Equals(DeviceInfo other)
        {
            return Equals(other as DeviceInfoTelrovex);
        }

        /// <summary>
        /// Strings go through string.Compare, so two nulls match. RuntimeHours and WatchdogCount
        /// must also match, along with the exact runtime type.
        /// </summary>
        public bool Equals(DeviceInfoTelrovex other)
        {
            if (other != null && other.GetType() == GetType() &&
                string.Compare(other.DeviceText, DeviceText) == 0 && other.DeviceType == DeviceType &&
                string.Compare(other.FwVersion, FwVersion) == 0 && other.Isolated == Isolated &&
                other.Parent == Parent && other.RuntimeHours == RuntimeHours &&
                other.WatchdogCount == WatchdogCount)
                return true;
            return false;
        }

        public override int GetHashCode()
        {
            // The strings are left out, because Equals compares them culture-sensitively.
            return new { DeviceType, Isolated, Parent, RuntimeHours, WatchdogCount }.GetHashCode();
        }
    }
}
