namespace RemoteModel.Model
{
    using System.Xml.Serialization;

    /// <summary>
    /// Update actions.
    /// </summary>
    public enum UpgradeAction
    {
        /// <summary>
        /// Copy action.
        /// </summary>
        [XmlEnum(Name = "copy")]
        Copy,

        /// <summary>
        /// Upgrade action.
        /// </summary>
        [XmlEnum(Name = "upgrade")]
        Upgrade
    }
}
