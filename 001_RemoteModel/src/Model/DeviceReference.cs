/*
 * Holds reference-detector settings: an enable flag plus detector number, level and backoff bytes,
 * each set through SetProperty. The Min/Max properties expose fixed bounds as instance values. The
 * setters do not apply those bounds, so callers have to check values themselves. Clone and Equals
 * cover the four stored values only.
 */
using RemoteModel.Helpers;
using System;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceReference : BindableBase, ICloneable, IEquatable<DeviceReference>
    {
        private bool _referenceEnabled;
        private byte _referenceDetector;
        private byte _referenceLevel;
        private byte _referenceBackoff;

        public bool ReferenceEnabled
        {
            get { return _referenceEnabled; }
            set
            {
                SetProperty(ref _referenceEnabled, value);
            }
        }

        public byte ReferenceDetector
        {
            get { return _referenceDetector; }
            set
            {
                SetProperty<byte>(ref _referenceDetector, value);
            }
        }

        public byte ReferenceLevel
        {
            get { return _referenceLevel; }
            set
            {
                SetProperty<byte>(ref _referenceLevel, value);
            }
        }

        public byte ReferenceBackoff
        {
            get { return _referenceBackoff; }
            set
            {
                SetProperty<byte>(ref _referenceBackoff, value);
            }
        }

        /// <summary>
        /// Detector numbers run 1 to 127, and level and backoff below run 0 to 99. A byte holds up
        /// to 255, so values past these bounds can still be stored.
        /// </summary>
        public byte MinRefDet
        {
            get { return 1; }
        }

        public byte MaxRefDet
        {
            get { return 127; }
        }

        public byte MinRefLevel
        {
            get { return 0; }
        }

        public byte MaxRefLevel
        {
            get { return 99; }
        }

        public byte MinRefBackoff
        {
            get { return 0; }
        }

        public byte MaxRefBackoff
        {
            get { return 99; }
        }

        public DeviceReference()
        {

        }

        public object Clone()
        {
            // Right-hand names in the initializer read this instance, so the copy takes the
            // current four values.
            return new DeviceReference()
            {
                ReferenceEnabled = ReferenceEnabled,
                ReferenceDetector = ReferenceDetector,
                ReferenceLevel = ReferenceLevel,
                ReferenceBackoff = ReferenceBackoff
            };
        }

        public bool Equals(DeviceReference other)
        {
            // Checks the exact runtime type first; after that, all four values must match.
            if (other != null && other.GetType() == this.GetType())
                if (this.ReferenceEnabled == other.ReferenceEnabled &&
                    this.ReferenceDetector == other.ReferenceDetector &&
                    this.ReferenceLevel == other.ReferenceLevel &&
                    this.ReferenceBackoff == other.ReferenceBackoff)
                    return true;

            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceReference);
        }

        public override int GetHashCode()
        {
            // The hash comes from the base class.
            return base.GetHashCode();
        }
    }
}
