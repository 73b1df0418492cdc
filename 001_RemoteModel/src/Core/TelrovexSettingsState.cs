namespace RemoteModel.Core
{
    /// <summary>
    /// Represents the settings state.
    /// </summary>
    public enum TelrovexSettingsState
    {
        /// <summary>
        /// Represents the core is free, it is not busy doing any task.
        /// </summary>
        Idle,

        /// <summary>
        /// Represents the core is writing the settings in the CMD.
        /// </summary>
        WritingSettings,

        /// <summary>
        /// Represents the core is querying the CMD.
        /// </summary>
        Querying
    }
}
