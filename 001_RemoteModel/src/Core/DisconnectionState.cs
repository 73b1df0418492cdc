namespace RemoteModel.Core
{
    /// <summary>
    /// Represent the disconnection state.
    /// </summary>
    public enum DisconnectionState
    {
        /// <summary>
        /// Represents the core is free, it is not busy doing any task.
        /// </summary>
        Idle,

        /// <summary>
        /// Represents the core is waiting for a disconnection.
        /// </summary>
        WaitingForDisconnection,

        /// <summary>
        /// Represents an error has occurred.
        /// </summary>
        Error
    }
}
