/*
 * XML-serializable wrapper for an event log, with the address, description and type of its device
 * and a version stamp.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using SenseNET;

namespace RemoteModel.Model
{
    [Serializable]
    public class SerializableEventLog
    {
        public string AssemblyVersion { get; set; }
        public byte DeviceAddress { get; set; }
        public string DeviceDescription { get; set; }
        public DeviceType DeviceType { get; set; }
        public EventLog EventLog { get; set; }

        /// <summary>
        /// Reads description and type from device.Settings.DevInfo, so the device must have
        /// settings with device info.
        /// </summary>
        public SerializableEventLog(EventLog eventLog, Device device)
        {
            AssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            this.EventLog = eventLog;
            DeviceAddress = device.Address;
            DeviceDescription = device.Settings.DevInfo.DeviceText;
            DeviceType = device.Settings.DevInfo.DeviceType;
        }

        public SerializableEventLog()
        {

        }
    }
}
