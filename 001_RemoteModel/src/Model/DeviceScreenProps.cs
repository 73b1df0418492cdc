/*
 * Holds a device's screen settings (brightness, soft key, timeout, power save and backlight mode)
 * as bindable properties with fixed range limits. Each setter stores its value through the base
 * class's SetProperty. Clone builds a new instance from all six values, and Equals and GetHashCode
 * use those same six values, so a clone compares equal to its source until either side is changed.
 */
using System;

using SenseNET;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceScreenProps : Helpers.BindableBase, ICloneable, IEquatable<DeviceScreenProps>
    {
        #region Constants

        /// <summary>
        /// The limits are read-only properties that return constants. No setter in this class
        /// checks Brightness or Timeout against them, so a value such as 20 is stored as given.
        /// </summary>
        public byte MinBrightness => 40;

        public byte MaxBrightness => 100;

        public byte MinTimeout => 1;

        public byte MaxTimeout => 99;

        #endregion

        #region Attributes

        private Byte _brightness;

        private SoftKey _softKey;

        private bool _timeoutEnable;

        private byte _timeout;

        private bool _powerSave;

        private BacklightMode _backlight;

        #endregion

        #region Properties

        public byte Brightness
        {
            get => _brightness;

            set => SetProperty(ref _brightness, value);
        }

        public SoftKey SoftKey
        {
            get => _softKey;

            set => SetProperty(ref _softKey, value);
        }

        public bool TimeoutEnable
        {
            get => _timeoutEnable;

            set => SetProperty(ref _timeoutEnable, value);
        }

        public byte Timeout
        {
            get => _timeout;

            set => SetProperty(ref _timeout, value);
        }

        public bool PowerSave
        {
            get => _powerSave;

            set => SetProperty(ref _powerSave, value);
        }

        public BacklightMode Backlight
        {
            get => _backlight;


            set => SetProperty(ref _backlight, value);
            
        }

        #endregion

        #region Constructor

        public DeviceScreenProps()
        {
        }

        #endregion

        /// <summary>
        /// Assigns the six values through the public setters of a fresh instance, so SetProperty
        /// runs on the copy for each one.
        /// </summary>
        public object Clone()
        {
            return new DeviceScreenProps
            {
                Brightness = Brightness,
                SoftKey = SoftKey,
                TimeoutEnable = TimeoutEnable,
                Timeout = Timeout,
                PowerSave = PowerSave,
                Backlight = Backlight
            };
        }

        public bool Equals(DeviceScreenProps other)
        {
            // The GetType check makes an instance of a derived class unequal to a plain
            // DeviceScreenProps, even when all six values match.
            if (other != null && other.GetType() == GetType()
                              && Brightness == other.Brightness
                              && SoftKey == other.SoftKey
                              && TimeoutEnable == other.TimeoutEnable
                              && Timeout == other.Timeout
                              && PowerSave == other.PowerSave
                              && Backlight == other.Backlight)
            {
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceScreenProps);
        }

        public override int GetHashCode()
        {
            // The anonymous type combines the six values, so the hash changes whenever a property
            // changes. An instance kept as a dictionary or set key must not be modified.
            return new { Brightness, SoftKey, TimeoutEnable, Timeout, PowerSave, Backlight }.GetHashCode();
        }
    }
}
