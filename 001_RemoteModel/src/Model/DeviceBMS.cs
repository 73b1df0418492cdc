/*
 * Holds the building-management-system link settings of a device: a protocol choice, a channel,
 * and an address, port and timeout for both Modbus and BACnet. XmlSerializer writes and reads only
 * Protocol, because every other public property carries XmlIgnore. Clone copies all eight values
 * into a new instance, and Equals compares the same eight, with the IP addresses compared by value
 * rather than by reference. The Multisense display settings construct one of these, then clone and
 * compare it as part of their own Clone and Equals.
 */
using System;
using System.Net;
using System.Xml.Serialization;
using RemoteModel.Helpers;
using SenseNET;



namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceBMS : BindableBase, ICloneable, IEquatable<DeviceBMS>
    {
        #region Properties

        //-----------------------------------------------------------
        //  Building Management System 
        //-----------------------------------------------------------
        private BMSProtocol _protocol;
        public BMSProtocol Protocol
        {
            get { return _protocol; }
            set { SetProperty(ref _protocol, value); }
        }

        //-----------------------------------------------------------
        //  BMS Channel
        //-----------------------------------------------------------
        private BMSChannel _channel;
        [XmlIgnore]
        public BMSChannel Channel
        {
            get { return _channel; }
            set { SetProperty(ref _channel, value); }
        }

        //-----------------------------------------------------------
        //  Modbus IP Address
        //-----------------------------------------------------------
        private IPAddress _modbusIP;
        /// <summary>
        /// IPAddress is a reference type, so this may be null. Clone assigns null through
        /// unchanged, and Equals treats two null addresses as equal.
        /// </summary>
        [XmlIgnore]
        public IPAddress ModbusIP
        {
            get { return _modbusIP; }
            set { SetProperty(ref _modbusIP, value); }
        }

        //-----------------------------------------------------------
        //  Modbus Port Address
        //-----------------------------------------------------------
        private int _modbusPort;
        /// <summary>
        /// The bounds 1 to 65535 span the usable TCP and UDP port numbers. They are offered for
        /// callers to check against, and the ModbusPort setter stores any int it is given.
        /// </summary>
        [XmlIgnore]
        public int MinModbusPort { get { return 1; } }
        [XmlIgnore]
        public int MaxModbusPort { get { return 65535; } }
        [XmlIgnore]
        public int ModbusPort
        {
            get { return _modbusPort; }
            set { SetProperty(ref _modbusPort, value); }
        }

        //-----------------------------------------------------------
        //  Modbus Timeout
        //-----------------------------------------------------------
        private byte _modbusTimeout;
        [XmlIgnore]
        public byte ModbusTimeout
        {
            get { return _modbusTimeout; }
            set { SetProperty(ref _modbusTimeout, value); }
        }

        //-----------------------------------------------------------
        //  BACNet IP Address
        //-----------------------------------------------------------
        private IPAddress _bacnetIP;
        [XmlIgnore]
        public IPAddress BacnetIP
        {
            get { return _bacnetIP; }
            set { SetProperty(ref _bacnetIP, value); }
        }

        //-----------------------------------------------------------
        //  BACNet Port Address
        //-----------------------------------------------------------
        private int _bacnetPort;
        [XmlIgnore]
        public int BacnetPort
        {
            get { return _bacnetPort; }
            set { SetProperty(ref _bacnetPort, value); }
        }

        //-----------------------------------------------------------
        //  BACNet Timeout
        //-----------------------------------------------------------
        private byte _bacnetTimeout;
        [XmlIgnore]
        public byte BacnetTimeout
        {
            get { return _bacnetTimeout; }
            set { SetProperty(ref _bacnetTimeout, value); }
        }
        #endregion


        //-----------------------------------------------------------

        #region Clone

        public object Clone() 
        {
            DeviceBMS res = new DeviceBMS();

            res.Protocol =      Protocol;
            res.Channel =       Channel;
            // The address is copied by reference, so the clone and the source hold the same
            // IPAddress instance.
            res.ModbusIP =      ModbusIP;
            res.ModbusPort =    ModbusPort;
            res.ModbusTimeout = ModbusTimeout;
            res.BacnetIP =      BacnetIP;
            res.BacnetPort =    BacnetPort;
            res.BacnetTimeout = BacnetTimeout;

            return res;
        }
        #endregion Clone

        //-----------------------------------------------------------
        #region Equals

        public bool Equals(DeviceBMS other)
        {
            // The two-argument Equals here is the static object.Equals. It returns true when both
            // addresses are null and false when only one is; otherwise it calls IPAddress.Equals,
            // which compares the addresses by value. For example, two separately parsed copies of
            // the same address pass this check even though they are distinct objects.
            if (other != null
                    && (other.GetType() == this.GetType())
                    && (other.Protocol == this.Protocol)
                    && (other.Channel == this.Channel)
                    && (Equals(other.ModbusIP, this.ModbusIP))
                    && (other.ModbusPort == this.ModbusPort)
                    && (other.ModbusTimeout == this.ModbusTimeout)
                    && (Equals(other.BacnetIP, this.BacnetIP))
                    && (other.BacnetPort == this.BacnetPort)
                    && (other.BacnetTimeout == this.BacnetTimeout)
                )
            {
                return true;
            }
            else
                return false;
        }

        public override bool Equals(object obj)
        {
            // A null argument, or one that is not a DeviceBMS, becomes null through the as cast
            // and yields false.
            return this.Equals(obj as DeviceBMS);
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
