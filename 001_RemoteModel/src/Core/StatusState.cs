namespace RemoteModel.Core
{
    /// <summary>
    /// Represents the status state.
    /// </summary>
    public enum StatusState
    {
        /// <summary>
        /// Represents the core is free, it is not busy doing any task.
        /// </summary>
        Idle,

        /// <summary>
        /// Represents the core is waiting for the "get status" response and analyzes the needed data.
        /// </summary>
        ReadingGetStatus,

        /// <summary>
        /// Represents the core is waiting for the "short response" response and analyzes the needed data.
        /// </summary>
        ReadingShortResponse
    }
}
