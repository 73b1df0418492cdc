/*
 * Root abstract settings type shared by command modules and detectors, holding device info,
 * actions and a time object. XmlInclude lets XmlSerializer handle both subclass families through
 * this type, and DevTime is kept out of the XML.
 */
using System;
using System.Xml.Serialization;
using RemoteModel.Helpers;

namespace RemoteModel.Model
{
    [Serializable]
    [XmlInclude(typeof(CommandModuleSettings))]
    [XmlInclude(typeof(DetectorSettings))]
    public  abstract class DeviceSettings : BindableBase, ICloneable, IEquatable<DeviceSettings>
    {
        #region Class Members
        private DeviceInfo _devInfo;
        private DeviceActions _devActions;
        [XmlIgnore] private DeviceTime _devTime;

        public abstract object Clone();
        public abstract bool Equals(DeviceSettings other);
        #endregion Class Members

        #region Class Constructor
        public DeviceSettings()
        {
            // This runs before any derived constructor, so every settings object starts with a
            // time object, while info and actions remain null until set.
            DevTime = new DeviceTime();
        }

        #endregion Class Constructor

        #region Class Properties
        public DeviceInfo DevInfo
        {
            get { return _devInfo; }
            set { SetProperty(ref _devInfo, value); }
        }

        public DeviceActions DevActions
        {
            get { return _devActions; }
            set { SetProperty(ref _devActions, value); }
        }
        [XmlIgnore]
        public DeviceTime DevTime
        {
            get { return _devTime; }
            set { SetProperty(ref _devTime, value); }

        }


        #endregion Class Properties

    }
}
