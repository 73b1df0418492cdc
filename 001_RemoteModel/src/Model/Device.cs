using RemoteModel.Helpers;

namespace RemoteModel.Model
{
    /// <summary>
    /// Device common details
    /// </summary>
    public abstract class Device : BindableBase
    {
        #region Private fields

        /// <summary>
        /// Device's address
        /// </summary>
        private byte _address;

        /// <summary>
        /// Device's event log
        /// </summary>
        private EventLog _deviceEventLog;

        /// <summary>
        /// Device's setting
        /// </summary>
        private DeviceSettings _settings;

        /// <summary>
        /// Device's extended status
        /// </summary>
        private DeviceExtendedStatus _extendedStatus;

        #endregion

        #region Public fields

        /// <summary>
        /// Device;s address
        /// </summary>
        public byte Address
        {
            get { return _address; }

            // The byte type limits the address to 0 to 255; nothing here checks for duplicates
            // among devices.
            set { SetProperty(ref _address, value); }
        }

        /// <summary>
        /// Device's event log
        /// </summary>
        public EventLog DeviceEventLog
        {
            get { return _deviceEventLog; }
            set { SetProperty(ref _deviceEventLog,value); }
        }

        /// <summary>
        /// Device's settings
        /// </summary>
        public DeviceSettings Settings
        {
            get { return _settings; }
            set { SetProperty(ref _settings, value); }
        }

        /// <summary>
        /// Device's extended status
        /// </summary>
        public DeviceExtendedStatus ExtendedStatus
        {
            get { return _extendedStatus; }
            set { SetProperty(ref _extendedStatus, value); }
        }
        #endregion

        /// <summary>
        /// Initialize a new instance of the Device
        /// </summary>
        /// <param name="address">The device's address</param>
        public Device(byte address)
        {
            // Settings is left null here; subclass constructors such as TelrovexDetector and
            // TelrovexCommandModule assign it. The setters run SetProperty during construction,
            // before any handler can be attached.
            this.Address = address;
            this.DeviceEventLog = new EventLog();
            this.ExtendedStatus = new DeviceExtendedStatus();
        }
   }
}
