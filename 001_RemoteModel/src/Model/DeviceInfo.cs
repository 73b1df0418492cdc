/*
 * Abstract base model for a device's identity data: address, type, text, firmware version,
 * isolation flag and parent, each kept in a private field and written through
 * BindableBase.SetProperty. The XmlInclude attributes let XmlSerializer write and read the two
 * listed derived types through a DeviceInfo reference. Those derived types must supply Clone and
 * Equals.
 */
using System;
using System.Xml.Serialization;
using SenseNET;

namespace RemoteModel.Model
{
	[Serializable]
	[XmlInclude(typeof(DeviceInfoTelrovex))]
	[XmlInclude(typeof(DeviceInfoMultisense))]
	public abstract class DeviceInfo : Helpers.BindableBase, ICloneable, IEquatable<DeviceInfo>
    {
        /// <summary>
        /// Sixteen is exposed for other code to size device text by; the DeviceText setter stores
        /// whatever string it is given without checking this length.
        /// </summary>
        public const int DeviceTextLength = 16;

        private byte _deviceAddress;

        /// <summary>
        /// DeviceAddress
        /// </summary>
        public byte DeviceAddress
        {
            get { return _deviceAddress; }
            set { SetProperty(ref _deviceAddress, value); }
        }

        private DeviceType _deviceType;

        /// <summary>
        /// DeviceType
        /// </summary>
        public DeviceType DeviceType
        {
            get { return _deviceType; }
            set { SetProperty(ref _deviceType, value); }
        }

        private string _deviceText;

        /// <summary>
        /// DeviceText
        /// </summary>
        public string DeviceText
        {
            get { return _deviceText; }
            set { SetProperty(ref _deviceText, value); }
        }

        private string _fwVersion;

        /// <summary>
        /// FwVersion
        /// </summary>
        public string FwVersion
        {
            get { return _fwVersion; }
            set { SetProperty(ref _fwVersion, value); }
        }

        private bool _isolated;
        /// <summary>
        /// Isolated
        /// </summary>
        public bool Isolated
        {
            get { return _isolated; }
            set { SetProperty(ref _isolated, value); }
        }

        private byte _parent;
        /// <summary>
        /// Parent
        /// </summary>
        public byte Parent
        {
            get { return _parent; }
            set { SetProperty(ref _parent, value); }
        }
		public abstract object Clone();

		/// <summary>
		/// Equality is left entirely to each derived type; this class compares none of its own
		/// fields.
		/// </summary>
		public abstract bool Equals(DeviceInfo other);
	}
}
