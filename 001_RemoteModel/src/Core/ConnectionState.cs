namespace RemoteModel.Core
{
    //For general CMD's communications, the termination events generally are:
    //- Response arrived (DONE)
    //- No response arrives until timeout (ERROR)
    //- CMD communications failure (DONE)
    //- User requests to abort the communicaitons in this CmdState (DONE)
    /// <summary>
    /// Represent the connection state.
    /// </summary>
    public enum ConnectionState
    {
        // not busy
        /// <summary>
        /// Represents the core is free, it is not busy doing any task.
        /// </summary>
        Idle,

        // communicating: send-listen-send
        /// <summary>
        /// Represents the core is waiting for a connection.
        /// </summary>
        WaitingForConnection,

        /// <summary>
        /// Represents the core is reading the access code.
        /// </summary>
        ReadingAccessCode,

        /// <summary>
        /// Represents the core is reading the cluster map.
        /// </summary>
        ReadingClusterMap,

        // from this point, messages carry on in the background and the CMD remains idle
        /// <summary>
        /// Represents the core is waiting for a disconnection.
        /// </summary>
        WaitingForDisconnection,

        /// <summary>
        /// Represents the core is querying the CMD.
        /// </summary>
        QueryingCluster,

        // termination:  error or aborted
        /// <summary>
        /// Represents an error has occurred.
        /// </summary>
        Error
    }
}
