/*
 * Holds five relay flags: general fault, auxiliary, pre-alarm, fire 1 and fire 2. ResetValues
 * clears them all through the property setters, Clone copies them into a new instance, and Equals
 * compares all five after an exact runtime type check. GetHashCode is built from the same five
 * flags, so equal objects get equal hashes.
 */
using RemoteModel.Helpers;
using System;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceRelays : BindableBase, ICloneable, IEquatable<DeviceRelays>
    {
        private bool _generalFault;
        private bool _auxAlarm;
        private bool _preAlarm;
        private bool _fire1Alarm;
        private bool _fire2Alarm;
        public bool GeneralFault
        {
            get { return _generalFault; }
            set
            {
                SetProperty(ref _generalFault, value);
            }
        }

        public bool AuxAlarm
        {
            get { return _auxAlarm; }
            set
            {
                SetProperty(ref _auxAlarm, value);
            }
        }

        public bool PreAlarm
        {
            get { return _preAlarm; }
            set
            {
                SetProperty(ref _preAlarm, value);
            }
        }

        public bool Fire1Alarm
        {
            get { return _fire1Alarm; }
            set
            {
                SetProperty(ref _fire1Alarm, value);
            }
        }

        public bool Fire2Alarm
        {
            get { return _fire2Alarm; }
            set
            {
                SetProperty(ref _fire2Alarm, value);
            }
        }

        public DeviceRelays()
        {

        }

        public object Clone()
        {
            return new DeviceRelays
            {
                GeneralFault = GeneralFault,
                PreAlarm = PreAlarm,
                Fire1Alarm = Fire1Alarm,
                Fire2Alarm = Fire2Alarm,
                AuxAlarm = AuxAlarm
            };
        }

        public void ResetValues()
        {
            // Each flag is cleared through its property rather than its field, so the SetProperty
            // path runs for all five.
            AuxAlarm = false;
            Fire1Alarm = false;
            Fire2Alarm = false;
            GeneralFault = false;
            PreAlarm = false;
        }

        public bool Equals(DeviceRelays other)
        {
            // Null or a subclass instance gives false, even when every flag matches.
            if (other != null && other.GetType() == this.GetType())
                if (other.GeneralFault == this.GeneralFault &&
                    other.PreAlarm == this.PreAlarm &&
                    other.Fire1Alarm == this.Fire1Alarm &&
                    other.Fire2Alarm == this.Fire2Alarm &&
                    other.AuxAlarm == this.AuxAlarm
                )
                    return true;

            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceRelays);
        }

        public override int GetHashCode()
        {
            // The anonymous type combines the five flags into one hash. Because the hash follows
            // the values, changing a flag while the object is stored in a HashSet or used as a
            // dictionary key leaves it filed under its old hash.
            return new { GeneralFault, PreAlarm, Fire1Alarm, Fire2Alarm, AuxAlarm }.GetHashCode();
        }
    }
}
