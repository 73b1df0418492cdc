namespace RemoteModel.Core
{
    /// <summary>
    /// Represent the file write state.
    /// </summary>
    public enum FileWriteState
    {
        /// <summary>
        /// Represents the core is free, it is not busy doing any task.
        /// </summary>
        Idle,

        /// <summary>
        /// Represents the core is writing segments of a file.
        /// </summary>
        WritingSegments,

        /// <summary>
        /// Represents the core is canceling.
        /// </summary>
        Cancelling,

        /// <summary>
        /// Represents the core is processing the language file.
        /// </summary>
        FileProcessing
    }
}
