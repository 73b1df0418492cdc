namespace RemoteModel.Model
{
    /// <summary>
    /// Detector details
    /// </summary>
    public abstract class Detector : Device
    {
        /// <summary>
        /// Unit Histogram details
        /// </summary>
        public Histogram DevHistogram { get; set; }

        /// <summary>
        /// Unit ChartRecord details
        /// </summary>
        public ChartRecord Chart { get; set; }

        /// <summary>
        /// Unit ModelShortPoll details 
        /// </summary>
        public DeviceShortPoll ShortPoll { get; set; }

        /// <summary>
        /// Initialize a new instance of Detector
        /// </summary>
        /// <param name="address">Address of the device</param>
        public Detector(byte address) : base(address)
        {
            // Chart is left null here; a subclass constructor sets the chart record type for its
            // unit, as TelrovexDetector does.
            this.DevHistogram = new Histogram();
            this.ShortPoll = new DeviceShortPoll();
        }
    }
}
