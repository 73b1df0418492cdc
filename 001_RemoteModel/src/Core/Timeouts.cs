namespace RemoteModel.Core
{
#region Timeouts
    /// <summary>
    /// Class that specifies the timeouts to the commands.
    /// </summary>
    public static class Timeouts
    {
        private const int Default = 5000;

        /// <summary>
        /// Indicates the number of milliseconds before a timeout occurs.
        /// </summary>
        public const int DefaultPCI = 8000;

        /// <summary>
        /// Indicates the number of milliseconds before an envelope timeout occurs.
        /// </summary>
        public const int SendSNThroughPCI = 15000;

        /// <summary>
        /// Indicates the maximum number of milliseconds before a timeout occurs.
        /// </summary>
        public const int MaxTimeoutResponse = 40000;

        /// <summary>
        /// Indicates the maximum number of milliseconds of a read short poll.
        /// </summary>
        public const int ReadingShortPoll = 1000;
        /// <summary>
        /// Indicates the maximum number of milliseconds to make a connection.
        /// </summary>
        public const int Connection = 5000;

        /// <summary>
        /// Indicates the maximum number of milliseconds to be disconnected.
        /// </summary>
        public const int Disconnection = 3000;

        /// <summary>
        /// Indicates the maximum number of milliseconds to send a command.
        /// </summary>
        public const int SendCommand = 15000;

        /// <summary>
        /// Indicates the maximum number of milliseconds to make a scan.
        /// </summary>
        public const int Scanning = 3000;

        /// <summary>
        /// Indicates the maximum number of milliseconds to read quick query response.
        /// </summary>
        public const int ReadQuickQueryResponse = Default;

        /// <summary>
        /// Indicates the maximum number of milliseconds to apply changes.
        /// </summary>
        public const int ApplyingChanges = 2000;

        /// <summary>
        /// Indicates the maximum number of milliseconds to make the engineering Factory Default Reset.
        /// </summary>
        public const int FactoryDefault = 5000;

        ///<summary>
        /// Indicates the maximum number of milliseconds to read alarm levels response.
        /// </summary>
        public const int ReadAlarmLevelsResponse = 10000;

        /// <summary>
        /// Indicates the maximum number of milliseconds to read chart records response.
        /// </summary>
        public const int ReadChartRecordResponse = 20000;

        /// <summary>
        /// Indicates the maximum number of milliseconds to read event logs response.
        /// </summary>
        public const int ReadEventLogResponse = 20000;

        /// <summary>
        /// Indicates the maximum number of milliseconds to send a file response.
        /// </summary>
        public const int SendFileResponse = 40000;

        /// <summary>
        /// Indicates the maximum number of milliseconds to read configuration settings.
        /// </summary>
        public const int ReadConfigurationResponse = 15000;

        /// <summary>
        /// Indicates the maximum number of milliseconds to read histogram.
        /// </summary>
        public const int ReadHistogramResponse = 25000;

        /// <summary>
        /// Indicates the maximum number of milliseconds to read histogram.
        /// </summary>
        public const int ReadTelrovexHistogramResponse = 5000;

        /// <summary>
        /// Indicates the maximum number of milliseconds to manage configuration session.
        /// </summary>
        public const int ManageConfigurationSession = 5000;

        /// <summary>
        /// Indicates the maximum number of milliseconds to read status response.
        /// </summary>
        public const int ReadStatusResponse = 25000;

        /// <summary>
        /// Indicates the maximum number of milliseconds to read file response.
        /// </summary>
        public const int ReadFileResponse = 300000;

        /// <summary>
        /// Indicates the maximum number of milliseconds to write file response.
        /// </summary>
        public const int WriteFileResponse = 300000;

        /// <summary>
        /// Indicates the maximum number of milliseconds to write configuration response.
        /// </summary>
        public const int WriteConfigurationResponse = 15000;

        /// <summary>
        /// Indicates the maximum number of milliseconds to read query response.
        /// </summary>
        public const int ReadQueryResponse = 5000;

        /// <summary>
        /// Indicates the maximum number of milliseconds to read flags timeout.
        /// </summary>
        public const int ReadStatusFlags = 5000;

        /// <summary>
        /// Indicates the maximum number of milliseconds to read status input timeout.
        /// </summary>
        public const int ReadInputStatus = 5000;

        /// <summary>
        /// Indicates the maximum number of milliseconds to read date and time timeout.
        /// </summary>
        public const int ReadDateTime = 10000;

        /// <summary>
        /// Indicates the maximum number of milliseconds to upgrade file response.
        /// </summary>
        public const int UpgradeFile = 5000;

        /// <summary>
        /// Indicates the maximum number of milliseconds to wait file process.
        /// </summary>
        public const int WaitFileProcess = 35000;

        /// <summary>
        /// Indicates the number of milliseconds to read network map response.
        /// </summary>
        public const int ReadNetworkMap = 10000;

        /// <summary>
        /// Indicates the number of milliseconds to read network map response from an Telrovex device.
        /// </summary>
        public const int ReadTelrovexNetworkMap = 5000;

        /// <summary>
        /// Indicates the maximum number of milliseconds before a execute debug command timeout occurs.
        /// </summary>
        public const int ExecuteDebugCommand = 15000;

        /// <summary>
        /// Indicates the maximum number of milliseconds to set the device language text.
        /// </summary>
        public const int SetLanguageFile = 1000;
    }
    #endregion
}
