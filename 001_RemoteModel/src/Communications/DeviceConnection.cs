namespace RemoteModel.Communications
{
    /// <summary>
    /// Specifies the connection between detector and display type. 
    /// </summary>
    public enum DeviceConnection
    {
        /// <summary>
        /// Specifies a connection with MultisenseCMD + MultisenseDetector.
        /// </summary>
        Multisense,

        /// <summary>
        /// Specifies a connection with MultisenseCMD + MultisenseTelrovex.
        /// </summary>
        Telrovex
    }
}
