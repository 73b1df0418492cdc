/*
 * Holds a device's network settings: the MAC address as text, the TCP port, and the IPv4 address,
 * netmask and gateway. Each address is exposed twice. An IPAddress property is hidden from XML
 * serialization, and a string twin is what XmlSerializer reads and writes; on load, the twin turns
 * dotted text into four bytes. Clone rebuilds each address from its bytes so the copy holds its
 * own IPAddress objects, and Equals compares all five settings.
 */
using System;
using System.Net;
using System.Xml.Serialization;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceTCPIP : Helpers.BindableBase, ICloneable, IEquatable<DeviceTCPIP>
    {
        #region Constants

        /// <summary>
        /// The port limits are constants for callers. The TCPPort setter stores any int, including
        /// 0 or values above 65535.
        /// </summary>
        public int MinTCPPort => 1;

        public int MaxTCPPort => 65535;
        #endregion

        #region Constructors

        public DeviceTCPIP()
        {
        }
        #endregion

        #region Properties

        public string MACAddress
        {
            get => _macAddress;

            set => SetProperty(ref _macAddress, value);
        }

        public int TCPPort
        {
            get => _tcpPort;

            set => SetProperty(ref _tcpPort, value);
        }

        [XmlIgnore]
        public IPAddress IpAddress
        {
            get => _ipAddress;


            set => SetProperty(ref _ipAddress, value);
            
        }

        public string IpAddressSerializable
        {
            // Null while no address has been set, so the serializer leaves it out. The same applies
            // to the other Serializable getters.
            get => _ipAddress?.ToString();
            
            set
            {
                var bytes = value.Split('.');

                var ipBytes = new byte[4];
                for (var i = 0; i < 4; i++)
                {
                    ipBytes[i] = Byte.Parse(bytes[i]);
                }

                // Writes the field directly instead of going through SetProperty, unlike the
                // IpAddress setter.
                _ipAddress = new IPAddress(ipBytes);
            }
        }

        [XmlIgnore]
        public IPAddress NetMask
        {
            get => _netMask;


            set => SetProperty(ref _netMask, value);
            
        }

        public string NetMaskSerializable
        {
            get => _netMask?.ToString();

            set
            {
                var bytes = value.Split('.');

                var maskBytes = new byte[4];
                for (var i = 0; i < 4; i++)
                {
                    maskBytes[i] = Byte.Parse(bytes[i]);
                }

                _netMask = new IPAddress(maskBytes);
            }
        }

        [XmlIgnore]
        public IPAddress Gateway
        {
            get => _gateway;


            set => SetProperty(ref _gateway, value);
            
        }

        public string GatewaySerializable
        {
            // Uses the same conversion for the gateway and throws the same exceptions on malformed
            // text.
            get => _gateway?.ToString();

            set
            {
                var bytes = value.Split('.');

                var gatewayBytes = new byte[4];
                for (var i = 0; i < 4; i++)
                {
                    gatewayBytes[i] = Byte.Parse(bytes[i]);
                }

                _gateway = new IPAddress(gatewayBytes);
            }
        }

        #endregion

        #region Attributes

        private IPAddress _ipAddress;

        private IPAddress _netMask;

        private IPAddress _gateway;

        private int _tcpPort;

        private string _macAddress;
        #endregion

        public object Clone()
        {
            var copy = new DeviceTCPIP
            {
                MACAddress = MACAddress,
                TCPPort = TCPPort
            };

            if (IpAddress == null)
            {
                copy.IpAddress = null;
            }
            else
            {
                // Built from GetAddressBytes, which returns a fresh array, so the copy holds its
                // own IPAddress object rather than the source's.
                copy.IpAddress = new IPAddress(IpAddress.GetAddressBytes());
            }

            if (NetMask == null)
            {
                copy.NetMask = null;
            }
            else
            {
                copy.NetMask = new IPAddress(NetMask.GetAddressBytes());
            }

            if (Gateway == null)
            {
                copy.Gateway = null;
            }
            else
            {
                copy.Gateway = new IPAddress(Gateway.GetAddressBytes());
            }

            return copy;
        }

        public bool Equals(DeviceTCPIP other)
        {
            // string.Compare is case-sensitive, so MAC strings that differ only in letter case are
            // unequal, and two null MACs compare as 0. The static Equals treats two null addresses
            // as equal and otherwise uses IPAddress equality.
            if (other != null && other.GetType() == GetType()
                              && string.Compare(MACAddress, other.MACAddress) == 0
                              && Equals(IpAddress, other.IpAddress)
                              && Equals(Gateway, other.Gateway)
                              && Equals(NetMask, other.NetMask)
                              && TCPPort == other.TCPPort)
            {
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceTCPIP);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
