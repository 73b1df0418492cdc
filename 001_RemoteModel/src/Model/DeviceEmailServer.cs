/*
 * Describes an SMTP server setting: IP address, port, sender address, user name and password. The
 * address is also exposed as a dotted string, and all properties are excluded from XML
 * serialization. Clone makes an independent copy, rebuilding the IPAddress from its bytes. Equals
 * checks every field, while GetHashCode uses only the port and IP.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using RemoteModel.Helpers;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceEmailServer : BindableBase, ICloneable, IEquatable<DeviceEmailServer>
    {
        /// <summary>
        /// Fixed, read-only bounds of 1 to 65535 for SMTPPort; the SMTPPort setter does not check
        /// them.
        /// </summary>
        public int MinSMTPPort { get { return 1; } }
        public int MaxSMTPPort { get { return 65535; } }

        [System.Xml.Serialization.XmlIgnore]
        public int SMTPPort { get { return _smtpPort; } set { SetProperty(ref _smtpPort, value); } }
        private int _smtpPort;

        [System.Xml.Serialization.XmlIgnore]
        public string SourceAddress { get { return _sourceAddress; } set { SetProperty(ref _sourceAddress, value); } }
        private string _sourceAddress;

        [System.Xml.Serialization.XmlIgnore]
        public string Password { get { return _password; } set { SetProperty(ref _password, value); } }
        private string _password;

        [System.Xml.Serialization.XmlIgnore]
        public string User { get { return _user; } set { SetProperty(ref _user, value); } }
        private string _user;

        [System.Xml.Serialization.XmlIgnore]
        public IPAddress IpServer { get { return _ipServer; } set { SetProperty(ref _ipServer, value); } }
        private IPAddress _ipServer;

        [System.Xml.Serialization.XmlIgnore]
        public string IpServerSerializable
        {
            get { return _ipServer.ToString(); }
            set
            {
                string[] parts = value.Split('.');
                byte[] ipBytes = new byte[4];
                for (int i = 0; i < 4; i++)
                    ipBytes[i] = byte.Parse(parts[i]);

                // Writes the field directly, which bypasses the IpServer setter and its
                // SetProperty call.
                _ipServer = new IPAddress(ipBytes);
            }
        }

        public object Clone()
        {
            var clone = new DeviceEmailServer();

            if (IpServer == null)
                clone.IpServer = null;
            else
                clone.IpServer = new IPAddress(IpServer.GetAddressBytes());
            clone.User = User;
            clone.Password = Password;
            clone.SMTPPort = SMTPPort;
            clone.SourceAddress = SourceAddress;

            return clone;
        }

        public bool Equals(DeviceEmailServer other)
        {
            if (other != null && other.GetType() == GetType())
            {
                if (string.Compare(SourceAddress, other.SourceAddress) != 0)
                    return false;
                if (SMTPPort != other.SMTPPort)
                    return false;
                if (string.Compare(Password, other.Password) != 0)
                    return false;
                if (string.Compare(User, other.User) != 0)
                    return false;
                // The static object.Equals handles nulls and then uses IPAddress value equality,
                // so two separate instances with the same bytes match.
                if (!Equals(IpServer, other.IpServer))
                    return false;
                return true;
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceEmailServer);
        }

        public override int GetHashCode()
        {
            // The strings are left out, because Equals compares them culture-sensitively.
            return new { SMTPPort, IpServer }.GetHashCode();
        }
    }
}
