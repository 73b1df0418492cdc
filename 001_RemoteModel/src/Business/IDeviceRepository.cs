namespace RemoteModel.Business
{
    using System.Collections.ObjectModel;
    using RemoteModel.Model;

    /// <summary>
    /// Interface for DeviceRepository.
    /// </summary>
    public interface IDeviceRepository
    {
        /// <summary>
        /// Gets or sets a collection with the <see cref="Device"/>.
        /// </summary>
        ObservableCollection<Device> DeviceCollection
        {
            // Setting this replaces the whole collection, so handlers subscribed to the old
            // collection's CollectionChanged stop receiving changes. DeviceRepository keeps this
            // list ordered by address only when AddDevice is used.
            get; set;
        }

        /// <summary>
        /// Gets or sets a collection with the offline <see cref="Device"/>.
        /// </summary>
        ObservableCollection<Device> OfflineDeviceCollection
        {
            // This list is independent of DeviceCollection. Clearing or adding to one never
            // changes the other, and nothing in the repository keeps a device out of both.
            get; set;
        }

        /// <summary>
        /// Returns the <see cref="Device"/> with the specified address.
        /// </summary>
        /// <param name="address">Address of the Device.</param>
        /// <returns>Device with the specified address. Null if it does not exist.</returns>
        Device GetDevice(byte address);

        /// <summary>
        /// Returns the offline <see cref="Device"/> with the specified address.
        /// </summary>
        /// <param name="address">Address of the Device.</param>
        /// <returns>Offline Device with the specified address. Null if it does not exist.</returns>
        Device GetOfflineDevice(byte address);

        /// <summary>
        /// Removes a <see cref="Device"/> from the specified address.
        /// </summary>       
        /// <param name="address">Address of the Device to be removed.</param>
        void RemoveDevice(byte address);

        /// <summary>
        /// Removes a offline <see cref="Device"/> from the specified address.
        /// </summary>       
        /// <param name="address">Address of the offline Device to be removed.</param>
        void RemoveOfflineDevice(byte address);
        
        /// <summary>
        /// Adds a <see cref="Device"/>.
        /// </summary>
        /// <param name="device">Device to add.</param>
        void AddDevice(Device device);

        /// <summary>
        /// Adds a offline <see cref="Device"/>.
        /// </summary>
        /// <param name="device">Device to add.</param>
        void AddOfflineDevice(Device device);

        /// <summary>
        /// Removes all devices of the collection.
        /// </summary>
        void ClearCollection();

        /// <summary>
        /// Removes all devices of the offline collection.
        /// </summary>
        void ClearOfflineCollection();
    }
}
