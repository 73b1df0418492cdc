namespace RemoteModel.Core
{
    /// <summary>
    /// Represent the restoring state.
    /// </summary>
    public enum RestoringState
    {
        /// <summary>
        /// Represents the core is free, it is not busy doing any task.
        /// </summary>
        Idle,

        /// <summary>
        /// Represents the core is restoring Telrovex functions.
        /// </summary>
        RestoringTelrovex,

        /// <summary>
        /// Represents the core is restoring Multisense detector functions.
        /// </summary>
        RestoringMultisenseDetector,

        /// <summary>
        /// Represents the core is restoring Multisense display functions.
        /// </summary>
        RestoringMultisenseDisplay,

        /// <summary>
        /// Represents the core is restoring Multisense cmd functions.
        /// </summary>
        RestoringMultisenseCMD,
    }
}
