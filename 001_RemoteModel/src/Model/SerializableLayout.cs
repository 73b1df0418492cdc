/*
 * XML-serializable layout: a collection of device info entries with the version of the assembly
 * that created it.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;

namespace RemoteModel.Model
{
    [Serializable]
    public class SerializableLayout
    {
        public string AssemblyVersion { get; set; }
        public Collection<DeviceInfo> DevInfoCollection { get; set; }

        /// <summary>
        /// Stores the given collection itself, so later edits to it show up here.
        /// </summary>
        public SerializableLayout(Collection<DeviceInfo> devInfoCollection)
        {
            AssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            DevInfoCollection = devInfoCollection;
        }

        public SerializableLayout()
        {
        }
    }
}
