namespace RemoteModel.Model
{
    /// <summary>
    /// Telrovex filter types.
    /// </summary>
    public enum TelrovexFilterType
    {
        /// <summary>
        /// Captures resets events.
        /// </summary>
        Resets,

        /// <summary>
        /// Captures isolate events.
        /// </summary>
        Isolates,

        /// <summary>
        /// Captures tests events.
        /// </summary>
        Tests,

        /// <summary>
        /// Captures alarms events.
        /// </summary>
        Alarms,

        /// <summary>
        /// Captures day night events.
        /// </summary>
        DayNigth,

        /// <summary>
        /// Captures fast learn events.
        /// </summary>
        FastLearn,

        /// <summary>
        /// Captures function changes events.
        /// </summary>
        FuntionChanges,

        /// <summary>
        /// Captures function downloads events.
        /// </summary>
        FunctionDownloads,

        /// <summary>
        /// Captures flow setup events.
        /// </summary>
        FlowSetup,

        /// <summary>
        /// Captures demo events.
        /// </summary>
        Demo,

        /// <summary>
        /// Captures access code events.
        /// </summary>
        AccessCode,

        /// <summary>
        /// Captures power up events.
        /// </summary>
        PowerUps,

        /// <summary>
        /// Captures faults events.
        /// </summary>
        Faults,
    }
}
