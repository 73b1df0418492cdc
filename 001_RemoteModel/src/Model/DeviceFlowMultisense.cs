using System;
using RemoteModel.Helpers;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceFlowMultisense : DeviceFlow, IEquatable<DeviceFlowMultisense>
    {
        public byte AspiratorSpeed { get { return _aspiratorSpeed; } set { SetProperty(ref _aspiratorSpeed, value); } }
        private byte _aspiratorSpeed;

        public bool PowerSave { get { return _powerSave; } set { SetProperty(ref _powerSave, value); } }
        private bool _powerSave;

        public PipeFlowRateMultisense FlowRate { get { return _flowRate; } set { SetProperty(ref _flowRate, value); } }
        private PipeFlowRateMultisense _flowRate;

        public byte FlowFaultDelay { get { return _flowFaultDelay; } set { SetProperty(ref _flowFaultDelay, value); } }
        private byte _flowFaultDelay;

        /// <summary>
        /// A filter expiry value of 109 means the filter is off. Enabling replaces only that value,
        /// giving year 0 and month 1; disabling forces both to 109. The nested expiry setters call
        /// back into this setter, and the recursion stops because each guard sees the field already
        /// updated.
        /// </summary>
        public bool EnableFilter
        {
            get { return _enableFilter; }
            //This must happen before the month and year or extra update work will be done
            //Due to system dependencies having to update the flow model we need this as a seperate checkbox to communicate with the device
            set
            {
                SetProperty(ref _enableFilter, value);
                if (value)
                {
                    //Enable filter, enable dialogs if they are set to off (109)
                    if(FilterExpiryYear == 109)
                        FilterExpiryYear = 0;
                    if (FilterExpiryMonth == 109)
                        FilterExpiryMonth = 1;
                }
                else
                {
                    //Disable filter, set dialogs to off (109)
                    if (FilterExpiryYear != 109)
                        FilterExpiryYear = 109;
                    if (FilterExpiryMonth != 109)
                        FilterExpiryMonth = 109;
                }
            }
        }
        private bool _enableFilter;

        /// <summary>
        /// Any month other than 109 turns the filter on, which turns a year of 109 into 0. Setting
        /// 109 turns the filter off and forces the year to 109 too.
        /// </summary>
        public byte FilterExpiryMonth 
        {
            get { return _filterExpiryMonth; }
            set
            {
                SetProperty(ref _filterExpiryMonth, value);
                if (value == 109)
                    EnableFilter = false; //See note about data dependency in EnableFilter
                else
                    EnableFilter = true;
            }
        }
        private byte _filterExpiryMonth;


        /// <summary>
        /// This mirrors the month. For example, with both at 109, setting the year to 25 enables
        /// the filter and resets the month to 1.
        /// </summary>
        public byte FilterExpiryYear
        {
            get { return _filterExpiryYear; }
            set
            {
                SetProperty(ref _filterExpiryYear, value);
                if (value == 109)
                    EnableFilter = false; //See note about data dependency in EnableFilter
                else
                    EnableFilter = true;

            }
        }
        private byte _filterExpiryYear;

        //These constants are for the xaml file to use.
        public override byte MinHigh { get { return 5; } }
        public override byte MaxHigh { get { return 99; } }
        public override byte MinLow { get { return 5; } }
        public override byte MaxLow { get { return 60; } }

        public DeviceFlowMultisense()
        {
        }

        public override object Clone()
        {
            // EnableFilter is not copied because it follows from the expiry setters, which run in
            // this order, month before year. A null FlowRate becomes a new instance.
            return new DeviceFlowMultisense
            {
                AspiratorSpeed = AspiratorSpeed,
                PowerSave = PowerSave,
                FlowRate = FlowRate != null ? (PipeFlowRateMultisense)FlowRate.Clone() : new PipeFlowRateMultisense(),
                FlowFaultDelay = FlowFaultDelay,
                FilterExpiryMonth = FilterExpiryMonth,
                FilterExpiryYear = FilterExpiryYear
            };
        }

        public bool Equals(DeviceFlowMultisense other)
        {
            if (other != null && other.GetType() == GetType())
            {
                // A null FlowRate equals only a null one. EnableFilter is left out because the
                // expiry values determine it.
                if (other.AspiratorSpeed != AspiratorSpeed
                    || other.PowerSave != PowerSave
                    || !Equals(other.FlowRate, FlowRate)
                    || other.FlowFaultDelay != FlowFaultDelay
                    || other.FilterExpiryMonth != FilterExpiryMonth
                    || other.FilterExpiryYear != FilterExpiryYear
                    )
                    return false;
                return true;
            }
            return false;
        }

        public override bool Equals(DeviceFlow other)
        {
            return Equals(other as DeviceFlowMultisense);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceFlowMultisense);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
