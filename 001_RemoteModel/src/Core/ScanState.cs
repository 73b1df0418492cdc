namespace RemoteModel.Core
{
    /// <summary>
    /// Represents the scan state.
    /// </summary>
    public enum ScanState
    {
        /// <summary>
        /// Represents the core is free, it is not busy doing any task.
        /// </summary>
        Idle,

        /// <summary>
        /// Represents the core is making a query version 2.
        /// </summary>
        QueryingV2,

        /// <summary>
        /// Represents the core is making a query version 3.
        /// </summary>
        QueryingV3,
    }
}
