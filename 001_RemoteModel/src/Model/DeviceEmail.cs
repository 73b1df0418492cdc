/*
 * Groups e-mail destination accounts with one server setting, both kept out of XML serialization,
 * and provides a deep copy and an ordered value comparison. Clone and Equals hand off to each
 * DeviceEmailAccount and to DeviceEmailServer for their own fields.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Net.Sockets;
using RemoteModel.Helpers;
using Connection;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceEmail : BindableBase, ICloneable, IEquatable<DeviceEmail>
    {
        [System.Xml.Serialization.XmlIgnore]
        public Collection<DeviceEmailAccount> Account { get { return _account; } set { SetProperty(ref _account, value); } }
        private Collection<DeviceEmailAccount> _account;

        [System.Xml.Serialization.XmlIgnore]
        public DeviceEmailServer Server { get { return _server; } set { SetProperty(ref _server, value); } }
        private DeviceEmailServer _server;

        public DeviceEmail()
        {
            Account = new Collection<DeviceEmailAccount>();
            Server = new DeviceEmailServer();
        }

        public object Clone()
        {
            var clone = new DeviceEmail();
            // Replaces the empty collection the constructor made. The loop copies at most four
            // accounts. When fewer exist, ElementAt throws on the first missing index, the empty
            // catch swallows it, and the clone keeps the accounts copied so far. Example: with two
            // accounts, indexes 0 and 1 are cloned and index 2 ends the loop.
            clone.Account = new Collection<DeviceEmailAccount>();
            try
            {
                for (int i = 0; i < 4; i++)
                    clone.Account.Add((DeviceEmailAccount)Account.ElementAt(i).Clone());
            }
            catch
            {
            }

            clone.Server = (DeviceEmailServer)Server.Clone();

            return clone;
        }

        public virtual bool Equals(DeviceEmail other)
        {
            if (other != null && other.GetType() == GetType())
            {
                if (!Server.Equals(other.Server))
                    return false;
                // Accounts must match both in count and in order.
                if (Account.Count != other.Account.Count)
                    return false;
                for (int i = 0; i < Account.Count; i++)
                    if (!Account[i].Equals(other.Account[i]))
                        return false;
                return true;
            }
            return false;
        }


        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceEmail);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
