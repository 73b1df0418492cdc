/*
 * Holds Telrovex miscellaneous values behind bindable properties, together with copy and
 * comparison routines. Clone copies all six values into a new instance. Equals(object) and the
 * base-class overload cast and pass on to the typed Equals, which needs the exact runtime type and
 * all six values equal. AccessCode carries XmlIgnore, so XmlSerializer does not write it and a
 * deserialized object has it at 0, while Clone and Equals still include it.
 */
using RemoteModel.Helpers;
using SenseNET;
using System;
using System.Xml.Serialization;

namespace RemoteModel.Model
{
    /// <summary>
    /// Miscellaneous Telrovex settings: chart recording rate, access code, separator condition and
    /// expiry, and the factory-default flag.
    /// </summary>
    [Serializable]
    public class DeviceMiscellaneousTelrovex : DeviceMiscellaneous, IEquatable<DeviceMiscellaneousTelrovex>
    {
        private TelrovexChartRate _chartRecordingRate;
        /// <summary>
        /// Kept as an int, so a code entered with leading zeros does not keep them.
        /// </summary>
        private int _accessCode;
        private byte _separatorCondition;
        private bool _factoryDefault;
        /// <summary>
        /// The expiry month and year are two separate fields, and neither setter checks a range.
        /// </summary>
        private byte _separatorExpiryMonth;
        private int _separatorExpiryYear;

        public TelrovexChartRate ChartRecordingRate
        {
            get { return _chartRecordingRate; }
            set { SetProperty(ref _chartRecordingRate, value); }
        }

        [XmlIgnore]
        public int AccessCode
        {
            get { return _accessCode; }
            set { SetProperty(ref _accessCode, value); }
        }

        public byte SeparatorCondition
        {
            get { return _separatorCondition; }
            set { SetProperty(ref _separatorCondition, value); }
        }

        public bool FactoryDefault
        {
            get { return _factoryDefault; }
            set { SetProperty(ref _factoryDefault, value); }
        }

        public byte SeparatorExpiryMonth
        {
            get { return _separatorExpiryMonth; }
            set { SetProperty(ref _separatorExpiryMonth, value); }
        }

        public int SeparatorExpiryYear
        {
            get { return _separatorExpiryYear; }
            set { SetProperty(ref _separatorExpiryYear, value); }
        }

        public DeviceMiscellaneousTelrovex() : base()
        {

        }

        /// <summary>
        /// Lists every Telrovex field. A field added to the class but left out here keeps its
        /// default in the copy.
        /// </summary>
        public override object Clone()
        {
            return new DeviceMiscellaneousTelrovex
            {
                ChartRecordingRate = this.ChartRecordingRate,
                AccessCode = this.AccessCode,
                SeparatorCondition = this.SeparatorCondition,
                FactoryDefault = this.FactoryDefault,
                SeparatorExpiryMonth = this.SeparatorExpiryMonth,
                SeparatorExpiryYear = this.SeparatorExpiryYear,
            };
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceMiscellaneousTelrovex);
        }

        /// <summary>
        /// Overrides the base comparison, so a call through a DeviceMiscellaneous reference checks
        /// the Telrovex fields.
        /// </summary>
        public override bool Equals(DeviceMiscellaneous other)
        {
            return Equals(other as DeviceMiscellaneousTelrovex);
        }

        public bool Equals(DeviceMiscellaneousTelrovex other)
        {
            // Because AccessCode takes part in equality, an object read back from XML compares
            // unequal to the one that was written unless its code was 0.
            if (other != null && other.GetType() == this.GetType())
                if (other.ChartRecordingRate == this.ChartRecordingRate &&
                    other.SeparatorExpiryYear == this.SeparatorExpiryYear &&
                    other.AccessCode == this.AccessCode &&
                    other.SeparatorCondition == this.SeparatorCondition &&
                    other.FactoryDefault == this.FactoryDefault &&
                    other.SeparatorExpiryMonth == this.SeparatorExpiryMonth
                    )
                    return true;

            return false;
        }

        /// <summary>
        /// The hash comes from the base class, not from the six compared values.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
