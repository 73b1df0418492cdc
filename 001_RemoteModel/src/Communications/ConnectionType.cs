namespace RemoteModel.Communications
{
    /// <summary>
    /// Specifies the connection type. 
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// Type of connection USB.
        /// </summary>
        USB,

        /// <summary>
        /// Type of connection Serial.
        /// </summary>
        Serial,

        /// <summary>
        /// Type of connection Ethernet.
        /// </summary>
        Ethernet,

        /// <summary>
        /// Type of connection Ethernet converter.
        /// </summary>
        EthernetConverter,

        /// <summary>
        /// Type of connection Bluetooth.
        /// </summary>
        Bluetooth,

        /// <summary>
        /// Type of connection Direct.
        /// </summary>
        Direct
    }
}
