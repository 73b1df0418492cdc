namespace RemoteModel.Core
{
// command messages are used in a protocol for general control of the CMD board (like
// resetting, isolating, and de-isolating) but do not involve reading and writing of
// the data bytes. LearnPipe is a special case that does involve reading and writing
// of the data bytes, but the core did not need to be aware of the process, thus
// saving a lot of effort.
    /// <summary>
    /// Represents the command state.
    /// </summary>
    public enum CommandState
    {
        /// <summary>
        /// Represents the core is free, it is not busy doing any task.
        /// </summary>
        Idle,

        /// <summary>
        /// Represents the core is sending a command.
        /// </summary>
        SendingCommand,

        /// <summary>
        /// Represents the core is waiting for any response.
        /// </summary>
        WaitingForResponse
    }
}
