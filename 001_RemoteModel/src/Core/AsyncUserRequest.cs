// signals from the UI that will cause the Core to change its current state
namespace RemoteModel.Core
{
    /// <summary>
    /// Represents a user request to change the core state. It means it sends a command.
    /// </summary>
    public enum AsyncUserRequest
    {
        /// <summary>
        /// Represents a request to pause the current core task.
        /// </summary>
        Pausing,

        /// <summary>
        /// Represents a request to resume the current core task.
        /// </summary>
        Paused,

        /// <summary>
        /// Represents a request to abort the current core task.
        /// </summary>
        Aborting,

        /// <summary>
        /// Represents a request to cancel the current core task.
        /// </summary>
        Aborted,

        /// <summary>
        /// Represents none of the other states.
        /// </summary>
        None
    }
}
