namespace RemoteModel.Model
{
    /// <summary>
    /// Represents the state of the demo mode.
    /// </summary>
    public enum DemoMode
    {
        /// <summary>
        /// Demo mode is on.
        /// </summary>
        On = 0,

        /// <summary>
        /// Demo mode is off.
        /// </summary>
        Off = 1,

        /// <summary>
        /// Demo mode has not been set up yet.
        /// </summary>
        None = 2
    }
}
