// sequence:
// pausing - paused - idle
namespace RemoteModel.Core
{
    /// <summary>
    /// Represent the file read state.
    /// </summary>
    public enum FileReadState
    {
        // not busy
        /// <summary>
        /// Represents the core is free, it is not busy doing any task.
        /// </summary>
        Idle,

        // busy
        /// <summary>
        /// Represents the core is preparing a file.
        /// </summary>
        Preparing,

        /// <summary>
        /// Represents the core is reading segments of a file.
        /// </summary>
        ReadingSegments,
       
        /// <summary>
        /// Represents the core is canceling.
        /// </summary>
        Cancelling
    }
}
