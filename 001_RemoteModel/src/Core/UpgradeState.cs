namespace RemoteModel.Core
{
    /// <summary>
    /// Represent the firmware upgrade state.
    /// </summary>
    public enum UpgradeState
    {
        /// <summary>
        /// Represents the core is free, it is not busy doing any task.
        /// </summary>
        Idle,

        /// <summary>
        /// Represents a request to enter bootloader.
        /// </summary>
        Entering,

        /// <summary>
        /// Represents a request to upgrade the firmware.
        /// </summary>
        Upgrading,

        /// <summary>
        /// Represents a request to exit from bootloader.
        /// </summary>
        Exiting,

        /// <summary>
        /// Represents a request to reboot the CMD.
        /// </summary>
        Rebooting
    }
}
