namespace RemoteModel.Model
{
    /// <summary>
    /// Upgrade modes.
    /// </summary>
    public enum UpgradeMode
    {
        /// <summary>
        /// No upgrade.
        /// </summary>
        None,

        /// <summary>
        /// All devices upgrade.
        /// </summary>
        All,

        /// <summary>
        /// Only detectors upgrade.
        /// </summary>
        Detectors,

        /// <summary>
        /// Only displays upgrade.
        /// </summary>
        Display
    }
}
