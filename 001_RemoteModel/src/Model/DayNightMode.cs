namespace RemoteModel.Model
{
    /// <summary>
    /// Day night mode.
    /// </summary>
    public enum DayNightMode
    {
        /// <summary>
        /// Represents the day mode.
        /// </summary>
        Day,

        /// <summary>
        /// Represents the night mode.
        /// </summary>
        Night
    }
}
