/*
 * XML-serializable wrapper that pairs a chart with the address, description and version of the
 * device it came from.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;

namespace RemoteModel.Model
{
    [Serializable]
    public class SerializableChartRecord
    {
        /// <summary>
        /// Gets or sets the firmware version.
        /// </summary>
        /// <value>
        /// The firmware version.
        /// </value>
        public String AssemblyVersion { get; set; }

        public byte DeviceAddress { get; set; }
        public String DeviceDescription { get; set; }
        public ChartRecord Chart { get; set; }

        /// <summary>
        /// Stamps the running assembly's version and copies address and description from the
        /// device, so device and its Settings.DevInfo must be non-null.
        /// </summary>
        public SerializableChartRecord(ChartRecord chart, Device device)
        {
            AssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            Chart = chart;
            DeviceAddress = device.Address;
            DeviceDescription = device.Settings.DevInfo.DeviceText;
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor.
        /// </summary>
        public SerializableChartRecord()
        {

        }
    }
}
