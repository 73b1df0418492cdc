namespace RemoteModel.Communications
{
    /// <summary>
    /// Represent the CMD state in the current transfer.
    /// </summary>
    public enum PCIState
    {
        /// <summary>
        /// Represents the CMD is free, it is not busy doing any task.
        /// </summary>
        Idle,
        
        /// <summary>
        /// Represents the CMD waiting for a acknowledgment to accept the connection.
        /// </summary>
        WaitingForConnectionAccepted,
    
        /// <summary>
        /// Represents the CMD waiting for a acknowledgment to accept the disconnection.
        /// </summary>
        WaitingForDisconnectionACK,
        
        /// <summary>
        /// Represents the CMD waiting for a acknowledgment to accept the command.
        /// </summary>
        WaitingForCommandACK,
        
        /// <summary>
        /// Represents the CMD waiting for a acknowledgment to accept the heartbeat.
        /// </summary>
        WaitingForHearbeatACK,
        
        /// <summary>
        /// Represents the CMD waiting for a acknowledgment to accept the listen message.
        /// </summary>
        WaitingForListenACK,
      
        /// <summary>
        /// Represents the CMD waiting for a acknowledgment to accept the stop listen message.
        /// </summary>
        WaitingForStopListenACK
    }
}
