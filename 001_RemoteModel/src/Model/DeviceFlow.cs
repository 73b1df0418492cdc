/*
 * Abstract base for a device's flow settings, deriving from BindableBase and serializable to XML.
 * Each subtype sets its own high and low byte limits. The speed (1–16), delay (0–240), month
 * (1–12) and year (0–99) limits are fixed here and shared by every subtype.
 */
using RemoteModel.Helpers;
using System;
using System.Xml.Serialization;

namespace RemoteModel.Model
{
    /// <summary>
    /// XmlSerializer only recognizes derived types listed in XmlInclude, so each subtype serialized
    /// through a DeviceFlow reference must appear here.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(DeviceFlowTelrovex))]
    [XmlInclude(typeof(DeviceFlowHSSD2))]
    [XmlInclude(typeof(DeviceFlowMultisense))]
    [XmlInclude(typeof(DeviceFlowOther))]
    [XmlInclude(typeof(DeviceFlowStampStratos))]
    [XmlInclude(typeof(DeviceFlowStratosNano))]
    public abstract class DeviceFlow : BindableBase, ICloneable, IEquatable<DeviceFlow>
    {
        public abstract byte MinHigh { get; }

        public abstract byte MaxHigh { get; }

        public abstract byte MinLow { get; }

        public abstract byte MaxLow { get; }

        public byte MinSpeed { get { return 1; } }

        public byte MaxSpeed { get { return 16; } }

        public byte MinDelay { get { return 0; } }

        public byte MaxDelay { get { return 240; } }

        public byte MinMonth { get { return 1; } }

        public byte MaxMonth { get { return 12; } }

        public byte MinYear { get { return 0; } }

        public byte MaxYear { get { return 99; } }

        public abstract object Clone();

        public abstract bool Equals(DeviceFlow other);
    }
}
