/*
 * Abstract settings shape for detector devices, grouping levels, flow, day/night, miscellaneous,
 * reference and diagnostics settings beneath the shared device settings. XmlInclude names the two
 * concrete detector subclasses so XmlSerializer can handle them through this base type, and each
 * subclass defines equality itself.
 */
using System;
using System.Xml.Serialization;
using RemoteModel.Helpers;

namespace RemoteModel.Model
{
    [Serializable]
    [XmlInclude(typeof(TelrovexDetectorSettings))]
    [XmlInclude(typeof(MultisenseDetectorSettings))]
    public abstract class DetectorSettings : DeviceSettings, IEquatable<DetectorSettings>
    {
        #region Class Members
        private DeviceMiscellaneous _devMisc;
        private DeviceFlow _devFlow;
        private DeviceDiagnostics _diag;
        private DeviceDayNight  _devDayNight;
        private DeviceReference _devReference;
        private DeviceLevels _devLevels;
        
        public abstract bool Equals(DetectorSettings other);
        #endregion Class Members
        #region Class Constructor
        public DetectorSettings()
        {
            // The base constructor has already created DevTime; here only the reference and
            // diagnostics groups are created, so levels, flow, day/night and miscellaneous remain
            // null until a subclass or deserialization assigns them.
            DevReference = new DeviceReference();
            Diag = new DeviceDiagnostics();
        }
        #endregion Class Constructor
        #region Class Properties

        public DeviceLevels DevLevels
        {
            get { return _devLevels; }
            set { SetProperty(ref _devLevels, value); }
        }
        public DeviceFlow DevFlow
        {
            get { return _devFlow; }
            set { SetProperty(ref _devFlow, value); }
        }
        public DeviceDayNight DevDayNight
        {
            get { return _devDayNight; }
            set { SetProperty(ref _devDayNight, value); }
        }
        public DeviceMiscellaneous DevMiscellaneous
        {
            get { return _devMisc; }
            set { SetProperty(ref _devMisc, value); }
        }
        public DeviceReference DevReference
        {
            get { return _devReference; }
            set { SetProperty(ref _devReference, value); }
        }
        /// <summary>
        /// Its XML element takes this property's name, Diag, since no XmlElement attribute
        /// overrides it.
        /// </summary>
        public DeviceDiagnostics Diag
        {
            get { return _diag; }
            set { SetProperty(ref _diag, value); }
        }
        #endregion Class Properties
    }
}
