namespace RemoteModel.Business
{
    using System.Collections.ObjectModel;
    using System.Linq;

    using RemoteModel.Helpers;
    using RemoteModel.Model;

    /// <summary>
    /// Class that collect called devices.
    /// </summary>
    public class DeviceRepository : IDeviceRepository
    {
        /// <summary>
        /// Gets or sets a collection with the <see cref="Device"/>.
        /// </summary>
        public ObservableCollection<Device> DeviceCollection
        {
            // The public setter lets a caller swap in any collection; ascending address order and
            // the no-duplicate rule are only restored for it when AddDevice next runs.
            get; set;
        }

        /// <summary>
        /// Gets or sets a collection with the offline devices.
        /// </summary>
        public ObservableCollection<Device> OfflineDeviceCollection
        {
            get; set;
        }

        /// <summary>
        /// Initializes a new instance of the class <see cref="DeviceRepository"/>.
        /// </summary>
        public DeviceRepository()
        {
            // Both lists start empty, so the getters do not return null unless a caller assigns
            // null through the setters.
            this.DeviceCollection = new ObservableCollection<Device>();
            this.OfflineDeviceCollection = new ObservableCollection<Device>();
        }
        
        /// <summary>
        /// Returns the <see cref="Device"/> with the specified address.
        /// </summary>
        /// <param name="address">Address of the Device.</param>
        /// <returns>Device with the specified address. Null if it does not exist.</returns>
        public Device GetDevice(byte address)
        {
            try
            {
                // AddDevice refuses a second device with the same address, so for devices added
                // through it there is at most one match. FirstOrDefault gives null when none
                // matches.
                return this.DeviceCollection.Where(device => device.Address == address).FirstOrDefault();
            }
            catch
            {
                // Any exception during the search, such as the collection changing while it is
                // enumerated, is reported to the caller as not found.
                return null; // Address already not exist.
            }
        }

        /// <summary>
        /// Returns the offline <see cref="Device"/> with the specified address.
        /// </summary>
        /// <param name="address">Address of the Device.</param>
        /// <returns>Offline Device with the specified address. Null if it does not exist.</returns>
        public Device GetOfflineDevice(byte address)
        {
            try
            {
                return this.OfflineDeviceCollection.Where(device => device.Address == address).FirstOrDefault();
            }
            catch
            {
                return null; // Address already not exist.
            }
        }
        
        /// <summary>
        /// Removes a <see cref="Device"/> from the specified address.
        /// </summary>       
        /// <param name="address">Address of the Device to be removed.</param>
        public void RemoveDevice(byte address)
        {
            try
            {
                this.DeviceCollection.RemoveAt(this.DeviceCollection.IndexOf(this.GetDevice(address)));
            }
            catch (System.Exception e)
            {
                // The failure is only traced, so the caller cannot tell whether anything was
                // removed.
                string message = "Traing to remove a nonexistent device. (Address " + address + " ). Error Code: " + e.Message;
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, this.ToString(), "RemoveDevice", message);
            }
        }

        /// <summary>
        /// Removes a offline <see cref="Device"/> from the specified address.
        /// </summary>       
        /// <param name="address">Address of the offline Device to be removed.</param>
        public void RemoveOfflineDevice(byte address)
        {
            try
            {
                this.OfflineDeviceCollection.RemoveAt(this.OfflineDeviceCollection.IndexOf(this.GetOfflineDevice(address)));
            }
            catch (System.Exception e)
            {
                string message = "Traing to remove a nonexistent device in OfflineDeviceCollection. (Address " + address + " ). Error Code: " + e.Message;
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, this.ToString(), "RemoveOfflineDevice", message);
            }
        }

        /// <summary>
        /// Adds a <see cref="Device"/>.
        /// </summary>
        /// <param name="device">Device to add.</param>
        public void AddDevice(Device device)
        {
            try
            {
                // A device whose address is already present is ignored rather than replacing the
                // stored one, so the first device added for an address is kept.
                if (this.GetDevice(device.Address) != null)
                {
                    return; // Address already exist. Don't add.
                }

                this.DeviceCollection.Add(device);
                // Sorting after every add keeps the list in ascending address order. For example,
                // adding 3 to a list holding 2 and 5 gives 2, 3, 5.
                this.Sort(); // Sort collection by address.
            }
            catch (System.Exception e)
            {
                string message = "Traing to add a device to the DeviceCollection. (Address " + device.Address + " ). Error Code: " + e.Message;
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, this.ToString(), "AddDevice", message);
            }
        }

        /// <summary>
        /// Adds a offline <see cref="Device"/>.
        /// </summary>
        /// <param name="device">Device to add.</param>
        public void AddOfflineDevice(Device device)
        {
            try
            {
                if (this.GetOfflineDevice(device.Address) != null)
                {
                    // The offline list has its own duplicate check. A device can be in both lists,
                    // because nothing here compares one list against the other.
                    return;             // Address already exist. Don't add.
                }

                this.OfflineDeviceCollection.Add(device);
                this.SortOfflineCollection();
            }
            catch (System.Exception e)
            {
                string message = "Traing to add a device to the OfflineDeviceCollection. (Address " + device.Address + " ). Error Code: " + e.Message;
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, this.ToString(), "AddOfflineDevice", message);
            }
        }
        
        /// <summary>
        /// Removes all devices of the collection.
        /// </summary>
        public void ClearCollection()
        {
            // Only the online list is emptied; the offline list keeps its devices.
            this.DeviceCollection.Clear();   
        }

        /// <summary>
        /// Removes all devices of the offline collection.
        /// </summary>
        public void ClearOfflineCollection()
        {
            this.OfflineDeviceCollection.Clear();
        }
        
        /// <summary>
        /// Sorts the collection in ascending order.
        /// </summary>
        private void Sort()
        {
            System.Collections.Generic.List<Device> tempList = new System.Collections.Generic.List<Device>();
            foreach (Device device in this.DeviceCollection)
            {
                tempList.Add(device);
            }

            // OrderBy is a stable sort, so entries with equal addresses keep their relative order.
            // With byte addresses a list built through AddDevice holds at most 256 devices.
            tempList = tempList.OrderBy(dev => dev.Address).ToList();
            // Clearing and re-adding raises one Reset and then one Add notification per device, so
            // a bound view sees the list empty and refill on every add.
            this.DeviceCollection.Clear();
            foreach (Device device in tempList)
            {
                this.DeviceCollection.Add(device);
            }
        }

        /// <summary>
        /// Sorts the offline collection in ascending order.
        /// </summary>
        private void SortOfflineCollection()
        {
            System.Collections.Generic.List<Device> tempList = new System.Collections.Generic.List<Device>();
            foreach (Device device in this.OfflineDeviceCollection)
            {
                tempList.Add(device);
            }

            tempList = tempList.OrderBy(dev => dev.Address).ToList();
            this.OfflineDeviceCollection.Clear();
            foreach (Device device in tempList)
            {
                this.OfflineDeviceCollection.Add(device);
            }
        }
    }
}
