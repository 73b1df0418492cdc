/*
 * XML-serializable bundle of device settings with the matching device addresses and a version
 * stamp.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RemoteModel.Model
{
    [Serializable]
    public class SerializableDeviceSettings
    {
        public string AssemblyVersion { get; set; }

        public List<byte> DevicesAddress { get; set; }

        public List<DeviceSettings> Settings { get; set; }

        /// <summary>
        /// Pairs devices and settings by position: the i-th device's address goes into the i-th
        /// settings entry, so devices must not outnumber settings or the index throws. Settings is
        /// the list passed in, not a copy.
        /// </summary>
        public SerializableDeviceSettings(List<DeviceSettings> deviceSettings, List<Device> devices)
        {
            AssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            Settings = deviceSettings;
            DevicesAddress = new List<byte>();
            int i = 0;
            foreach (var device in devices)
            {
                DevicesAddress.Add(device.Address);
                Settings[i++].DevInfo.DeviceAddress = device.Address;
            }
        }
        public SerializableDeviceSettings()
        {

        }
    }
}
