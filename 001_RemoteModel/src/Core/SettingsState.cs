namespace RemoteModel.Core
{
    /// <summary>
    /// Represents the settings state.
    /// </summary>
    public enum SettingsState
    {
        /// <summary>
        /// Represents the core is free, it is not busy doing any task.
        /// </summary>
        Idle,

        /// <summary>
        /// Represents the core is establishing session with a CMD.
        /// </summary>
        EstablishingSession,

        /// <summary>
        /// Represents the core is reading settings from a device.
        /// </summary>
        ReadingSettings,

        /// <summary>
        /// Represents the core is writing settings in a CMD.
        /// </summary>
        WritingSettings,

        /// <summary>
        /// Represents the core is applying new settings.
        /// </summary>
        ApplyingChanges,

        /// <summary>
        /// Represents the core is closing session of a CMD.
        /// </summary>
        ClosingSession,

        /// <summary>
        /// Represents the core is reading the date and time of the CMD.
        /// </summary>
        ReadingTime,
        /// <summary>
        /// Represents the core is writing the date and time in the CMD.
        /// </summary>
        WritingTime,
        /// <summary>
        /// Represents the core is disconnecting and closing session with the CMD.
        /// </summary>
        Disconnecting,
        /// <summary>
        /// Represents the core is establishing connection with the CMD.
        /// </summary>
        Connecting,
        /// <summary>
        /// Represents the core is asking for device name and version from version 2 and 3.
        /// </summary>
        Querying
    }
}
