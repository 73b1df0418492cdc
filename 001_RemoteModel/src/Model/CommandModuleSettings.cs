/*
 * Abstract settings shape for command-module devices, adding bus setup, passwords and matrix scan
 * groups on top of the shared device settings. The XmlInclude attributes let XmlSerializer write
 * and read the two listed concrete subclasses when they sit behind this base type.
 */
using System;
using System.Xml.Serialization;
using RemoteModel.Helpers;

namespace RemoteModel.Model
{
    [Serializable]
    [XmlInclude(typeof(TelrovexCommandModuleSettings))]
    [XmlInclude(typeof(MultisenseDisplaySettings))]
    public abstract class CommandModuleSettings : DeviceSettings, IEquatable<CommandModuleSettings>
    {
        #region Class Members
        private DeviceBusSetup _devBusSetup;
        private DevicePasswords _devPasswords;
        private DeviceMatrixScan _devMatrixScan;

        /// <summary>
        /// Each concrete subclass supplies its own equality over this type.
        /// </summary>
        public abstract bool Equals(CommandModuleSettings other);
        #endregion Class Members
        #region Class Constructor
        public CommandModuleSettings()
        {
            // Only the matrix scan group is created here, so bus setup and passwords stay null
            // until something assigns them.
            DevMatrixScan = new DeviceMatrixScan();
        }
        #endregion Class Constructor
        #region Class Properties
        public DeviceBusSetup DevBusSetup
        {
            get { return _devBusSetup; }
            set { SetProperty(ref _devBusSetup, value); }
        }

        public DevicePasswords DevPasswords
        {
            get { return _devPasswords; }
            set { SetProperty(ref _devPasswords, value); }
        }
        public DeviceMatrixScan DevMatrixScan
        {
            get { return _devMatrixScan; }
            set { SetProperty(ref _devMatrixScan, value); }
        }
        #endregion Class Properties
    }
}
