/*
 * Abstract base for per-device action settings, holding the latching-faults flag and leaving
 * cloning and equality to the three subclasses named by XmlInclude, which XmlSerializer needs in
 * order to handle them through this type.
 */
using System;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using RemoteModel.Helpers;

namespace RemoteModel.Model
{
    [Serializable]
    [XmlInclude(typeof(DeviceActionsTelrovex))]
    [XmlInclude(typeof(DeviceActionsMultisenseDetector))]
    [XmlInclude(typeof(DeviceActionsMultisenseDisplay))]
    public abstract class DeviceActions : BindableBase, ICloneable, IEquatable<DeviceActions>        
    {
        #region Class Members
        private bool _latchingFaults;

        public abstract object Clone();
        public abstract bool Equals(DeviceActions other);
        #endregion
        #region Class Properties

        public bool LatchingFaults
        {
            get { return _latchingFaults; }
            set { SetProperty(ref _latchingFaults, value); }
        }
        #endregion
    }
}
