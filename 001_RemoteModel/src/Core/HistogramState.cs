namespace RemoteModel.Core
{
    /// <summary>
    /// Represents the histogram state.
    /// </summary>
    public enum HistogramState
    {
        /// <summary>
        /// Represents the core is free, it is not busy doing any task.
        /// </summary>
        Idle,

        /// <summary>
        /// Represents the core is waiting for the "get histogram" response and analyzes the needed data.
        /// </summary>
        WaitingHistogram,

        /// <summary>
        /// Represents the core is waiting for the "get status" response and analyzes the needed data.
        /// </summary>
        WaitingStatus,

        /// <summary>
        /// Represents the core is waiting for the second "get status" response and analyzes the needed data.
        /// </summary>
        WaitingStatus2
    }
}
