namespace RemoteModel.Core
{
    /// <summary>
    /// Represents the chart live state.
    /// </summary>
    public enum ChartLiveState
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
        /// Represents the core is waiting for the "get function" response and analyzes the needed data.
        /// </summary>
        WaitingGetFunction
    }
}
