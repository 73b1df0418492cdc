namespace RemoteModel.Core
{
    /// <summary>
    /// Represents the core state.
    /// </summary>
    public enum MainState
    {
        /// <summary>
        /// Represents the core is disconnected.
        /// </summary>
        Disconnected,

        /// <summary>
        /// Represents the core is connecting.
        /// </summary>
        Connecting,

        /// <summary>
        /// Represents the core is disconnecting.
        /// </summary>
        Disconnecting,

        /// <summary>
        /// Represents the core is free, it is not busy doing any task.
        /// </summary>
        Idle,

        /// <summary>
        /// Represents the core is resetting a detector.
        /// </summary>
        Resetting,

        /// <summary>
        /// Represents the core is isolating a detector.
        /// </summary>
        Isolating,

        /// <summary>
        /// Represents the core is scanning the bus.
        /// </summary>
        BusScanning,

        /// <summary>
        /// Represents the core is reading a histogram from a device.
        /// </summary>
        ReadingHistogram,

        /// <summary>
        /// Represents the core is reading status from a detector.
        /// </summary>
        ReadingStatus,

        /// <summary>
        /// Represents the core is reading the event log from a detector.
        /// </summary>
        ReadingEventLog,

        /// <summary>
        /// Represents the core is reading short poll from a detector.
        /// </summary>
        ReadingShortPoll,

        /// <summary>
        /// Represents the core is erasing the event log on a device.
        /// </summary>
        ErasingEventLog,

        /// <summary>
        /// Represents the core is reading a chart record from a detector.
        /// </summary>
        ReadingChartRecord,

        /// <summary>
        /// Represents the core is erasing the chart record log on a device.
        /// </summary>
        ErasingChartRecord,

        /// <summary>
        /// Represents the core is reading live a chart record from a detector.
        /// </summary>
        ReadingChartLive,

        /// <summary>
        /// Represents the core is reading settings from a device.
        /// </summary>
        ReadingSettings,

        /// <summary>
        /// Represents the core is writing settings on a device.
        /// </summary>
        WritingSettings,

        /// <summary>
        /// Represents the core is setting Telrovex relays on a device.
        /// </summary>
        SettingsRelays,

        /// <summary>
        /// Represents the core is reading a quick query of a device.
        /// </summary>
        ReadingQuickQuery,

        /// <summary>
        /// Represents the core is reading scanning the network.
        /// </summary>
        NetworkScanning,

        /// <summary>
        /// Represents the core is reading the pipe calibration on the device.
        /// </summary>
        StartingPipeCalibration,

        /// <summary>
        /// Represents the core is reading the fast learn on the device.
        /// </summary>
        StartingFastLearn,

        /// <summary>
        /// Represents the core is reading reseting the device settings to factory default.
        /// </summary>
        StartingFactoryDefault,

        /// <summary>
        /// Represents the core is stopping programmed isolate on a device.
        /// </summary>
        StartingStopingProgrammedIsolate,

        /// <summary>
        /// Represents the core is saving functions settings.
        /// </summary>
        SavingFunctionSettings,

        /// <summary>
        /// Represents the core is restoring function settings.
        /// </summary>
        RestoringFunctionSettings,

        /// <summary>
        /// Represents the core is latching the relays.
        /// </summary>
        LatchingRelays,

        /// <summary>
        /// Represents the core is setting the language text.
        /// </summary>
        SettingLanguageText,

        /// <summary>
        /// Represents the core is listening a cluster.
        /// </summary>
        Listening,

        /// <summary>
        /// Represents the core is stoping the listen session.
        /// </summary>
        StoppingListen,

        /// <summary>
        /// Represents the core is upgrading a firmware.
        /// </summary>
        UpgradingFirmware,

        /// <summary>
        /// Represents the core is writing a file.
        /// </summary>
        WritingFile,

        /// <summary>
        /// Represents the core is upgrading a file.
        /// </summary>
        UpgradingFile,

        /// <summary>
        /// Represents the core is reading network status from a Multisense Display.
        /// </summary>
        ReadingNetworkStatus
    }
}
