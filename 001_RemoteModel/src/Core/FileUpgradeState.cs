namespace RemoteModel.Core
{
    /// <summary>
    /// Represents the upgrade state.
    /// </summary>
    public enum FileUpgradeState
    {
        /// <summary>
        /// Represents the core is free, it is not busy doing any task.
        /// </summary>
        Idle,

        /// <summary>
        /// Represents the core is starting to upgrade a file.
        /// </summary>
        Starting,

        /// <summary>
        /// Represents the core is upgrading a file.
        /// </summary>
        Upgrading
    }
}
