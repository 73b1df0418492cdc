namespace RemoteModel.Core
{
    /// <summary>
    ///  Represents the Multisense network business logic state
    /// </summary>
    public enum MultisenseNetworkScanState
    {
        /// <summary>
        /// Represents the core is free, it is not busy doing any task.
        /// </summary>
        Idle,

        /// <summary>
        /// Represents the core is starting the network scan.
        /// </summary>
        StartScan,

        /// <summary>
        /// Represents the core is starting the cluster scan.
        /// </summary>
        StartClusterScan,

        /// <summary>
        /// Represents the core is listening the cluster.
        /// </summary>
        Listen,

        /// <summary>
        /// Represents the core is stoping listening the cluster.
        /// </summary>
        StopListen,

        /// <summary>
        /// Represents the core is reading network configuration from a display.
        /// </summary>
        ReadNetwork,

        /// <summary>
        /// Represents the core is applying the network configuration to a display.
        /// </summary>
        ApplyNetwork,

        /// <summary>
        /// Represents the core is polling network configuration from a display.
        /// </summary>
        ReadPolling
    }
}
