namespace RemoteModel.Model
{
    /// <summary>
    /// Multisense filter types.
    /// </summary>
    public enum MultisenseFilterType
    {
        /// <summary>
        /// Captures alarms events.
        /// </summary>
        Alarms,

        /// <summary>
        /// Captures warnings events.
        /// </summary>
        Warnings,

        /// <summary>
        /// Captures the detector flags timeout.
        /// </summary>
        FlagsInformation,

        /// <summary>
        /// Captures other types of informations.
        /// </summary>
        OtherInformation,

        /// <summary>
        /// Captures telrovex events.
        /// </summary>
        TelrovexInformation,

        /// <summary>
        /// Captures faults events.
        /// </summary>
        Faults,
    }
}
