namespace RemoteModel.Core
{
    using System;
    using System.ComponentModel;
    using System.Net;

    using RemoteModel.Communications;
    using RemoteModel.Model;

    /// <summary>
    /// Interface for Core.
    /// </summary>
    public interface ICore : INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when the specified core asynchronous operation completes.
        /// </summary>
        event EventHandler<OperationFinishedEventArgs> OperationFinished;

        /// <summary>
        /// Gets or sets a value indicating whether an asynchronous operation is still in progress.
        /// </summary>
        bool OperationInProgress
        {
            // The Start, Cancel and Connect methods return void and report completion through
            // OperationFinished. This flag tells whether such an operation is still running. It is
            // settable, so callers can change it outside the normal completion path and must keep
            // it consistent with the event.
            get; set;
        }

        /// <summary>
        /// Gets the connection information.
        /// </summary>
        ConnectionInfo ConnectionInfo
        {
            // Read-only. The connection is set up through the Connect methods, not by assigning
            // this property.
            get;
        }

        /// <summary>
        /// Gets the current state of the core.
        /// </summary>
        MainState CurrentState
        {
            // Values come from MainState, which includes Disconnected, Connecting and
            // Disconnecting alongside Idle and the busy states. A consumer that only checks for
            // Idle will also treat those three as busy.
            get;
        }

        /// <summary>
        /// Gets the current substate of the core.
        /// </summary>
        MainState CurrentSubstate
        {
            // This is typed as MainState, the same as CurrentState, not as one of the
            // per-operation enums such as ScanState, SettingsState or UpgradeState. It can
            // therefore only hold MainState values.
            get;
        }

        /// <summary>
        /// Gets the current user request.
        /// </summary>
        AsyncUserRequest UserRequest
        {
            // None is the value that means no pause or abort request is pending. Pausing, Paused,
            // Aborting and Aborted are the request values that scans and transfers react to,
            // through PauseScanBus, ResumeScanBus and the Cancel methods.
            get;
        }

        /// <summary>
        /// Gets the reception progress.
        /// </summary>
        double ReceptionProgress
        {
            // This is a double, so partial progress within a transfer can be reported as a
            // fraction rather than whole steps.
            get;
        }

        /// <summary>
        /// Gets the current CMD address in progress.
        /// </summary>
        byte CurrentAddressInProgress
        {
            // This is a byte, so it can hold any address from 0 to 255. StartScanBus scans 0 to
            // 127 by default, so during a default scan this stays within that range.
            get;
        }

        /// <summary>
        /// Gets the information about the current state of the file being read or sent.
        /// </summary>
        FileProgressInfo FileProgress
        {
            // This covers both directions, file reads and file sends, so one object describes
            // whichever transfer is running.
            get;
        }

        /// <summary>
        /// Gets a value indicating whether the read chart process is in input status mode.
        /// </summary>
        bool DynamicFileDownload
        {
            // This is get-only, so a caller can observe the mode but cannot switch the chart read
            // into or out of input status mode through this interface.
            get;
        }

        /// <summary>
        /// Sends a message to start a connection in USB mode.
        /// </summary>
        /// <param name="comPort">Name of com port.</param>
        /// <param name="password">Password use to connect with the device.</param>
        void ConnectUSB(string comPort, int password);

        /// <summary>
        /// Sends a message to start a connection in serial mode.
        /// </summary>
        /// <param name="comPort">Name of com port.</param>
        void ConnectSerial(string comPort);

        /// <summary>
        /// Sends a message to start a connection in Ethernet mode.
        /// </summary>
        /// <param name="ip">IP address of the device.</param>
        /// <param name="tcpPort">TCP port of the device.</param>
        /// <param name="password">Password use to connect with the device.</param>
        void ConnectEthernet(IPAddress ip, int tcpPort, int password);
        
        /// <summary>
        /// Sends a message to start a connection in Ethernet converter mode.
        /// </summary>
        /// <param name="ip">IP address of the converter.</param>
        /// <param name="tcpPort">TCP port of the converter.</param>
        void ConnectEthernetConverter(IPAddress ip, int tcpPort);

        /// <summary>
        /// Sends a message to start a connection in Bluetooth mode.
        /// </summary>
        /// <param name="deviceName">The device name.</param>
        void ConnectBluetooth(string deviceName);

        /// <summary>
        /// Sends a message to start disconnecting.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Sends a message to start a global reset.
        /// </summary>
        void StartGlobalReset();

        /// <summary>
        /// Sends a message to start a reset in a determined device.
        /// </summary>
        /// <param name="device">The device to reset.</param>
        void StartReset(Device device);

        /// <summary>
        /// Sends a message to start a isolate in a determined device.
        /// </summary>
        /// <param name="device">The device to isolate.</param>
        void StartIsolate(Device device);

        /// <summary>
        /// Sends a message to start a deisolate in a determined device.
        /// </summary>
        /// <param name="device">The device to deisolate.</param>
        void StartDeisolate(Device device);

        /// <summary>
        /// Sends a message to start pipe calibration in a determined device.
        /// It starts calculating algorithms and learning levels.
        /// </summary>
        /// <param name="device">The device to calibrate.</param>
        void StartPipeCalibration(Device device);

        /// <summary>
        /// Sends a message to start a fastlearn in a determined device.
        /// </summary>
        /// <param name="device">The device to fast learn.</param>
        void StartFastLearn(Device device);

        /// <summary>
        /// Sends a message to start a erase event log in a determined device.
        /// </summary>
        /// <param name="device">The device to erase event log.</param>
        void StartEraseEventLog(Device device);

        /// <summary>
        /// Sends a message to start a factory default in a determined device.
        /// </summary>
        /// <param name="device">The device to factory default.</param>
        /// <param name="broadcastMode">Indicates whether to send the message in broadcast mode or in multisense cluster.</param>
        void StartFactoryDefault(Device device, bool? broadcastMode);

        /// <summary>
        /// Sends a message to start erasing the content of the chart records log
        /// of a determined device.
        /// </summary>
        /// <param name="device">The device to erase event log.</param>
        void StartEraseChartRecord(Device device);

        /// <summary>
        /// Sends a message to start a new listen session.
        /// </summary>
        void StartListenSenseNETBus();

        /// <summary>
        /// Sends a message to stop the current listen session.
        /// </summary>
        void StopListenSenseNETBus();

        /// <summary>
        /// Sends a message to start a scan bus from X address to Y address.
        /// </summary>
        /// <param name="startAddress">Start address of the cluster.</param>
        /// <param name="endAddress">End address of the cluster.</param>
        /// <param name="retries">Number of retries to discover a device.</param>
        /// <param name="scanTimeout">Scan timeout.</param>
        void StartScanBus(byte startAddress = 0, byte endAddress = 127, int retries = 2, int scanTimeout = Timeouts.Scanning);

        /// <summary>
        /// Sends a message to pause the current scan.
        /// </summary>
        void PauseScanBus();

        /// <summary>
        /// Sends a message to resume the current scan.
        /// </summary>
        void ResumeScanBus();

        /// <summary>
        /// Sends a message to cancel the current scan.
        /// </summary>
        void CancelScanBus();

        /// <summary>
        /// Sends a message to start a quick query in a discovered device.
        /// </summary>
        /// <param name="deviceAddress">The device address where it will start the quick query.</param>
        void StartQuickQuery(byte deviceAddress);

        /// <summary>
        /// Sends a message to start a reading event log from a determined device.
        /// </summary>
        /// <param name="device">The device to download.</param>
        void StartReadEventLog(Device device);

        /// <summary>
        /// Sends a message to cancel the current event log transmission.
        /// </summary>
        /// <param name="device">The device that is being downloaded.</param>
        void CancelEventLogTransmision(Device device);

        /// <summary>
        /// Sends a message to start a reading event log between X date-time and Y date-time from a determined device.
        /// </summary>
        /// <param name="device">The device to download.</param>
        /// <param name="startDate">The start date to read.</param>
        /// <param name="endDate">The end date to read.</param>
        void StartReadEventLog(Device device, DateTime startDate, DateTime endDate);

        /// <summary>
        /// Sends a message to start a reading the last X events from a determined device.
        /// </summary>
        /// <param name="device">The device to download.</param>
        /// <param name="numberEvents">Number of events to download.</param>
        void StartReadEventLog(Device device, int numberEvents);

        /// <summary>
        /// Sends a message to start a reading histogram from a determined device.
        /// </summary>
        /// <param name="device">The device to download.</param>
        void StartReadHistogram(Device device);

        /// <summary>
        /// Sends a message to start a short poll from a determined device.
        /// </summary>
        /// <param name="device">The device to short poll.</param>
        void StartShortPoll(Device device);

        /// <summary>
        /// Sends a message to start a reading status from a determined device.
        /// </summary>
        /// <param name="detector">The device to get status.</param>
        void StartReadStatus(MultisenseDetector detector);

        /// <summary>
        /// Sends a message to start a reading extended status from a determined device.
        /// </summary>
        /// <param name="device">The device to get status.</param>
        void StartReadExtendedStatus(Device device);

        /// <summary>
        /// Sends a message to start a reading network status from a determined device.
        /// </summary>
        /// <param name="display">The device to get network status.</param>
        void StartReadNetworkStatus(MultisenseDisplay display);

        /// <summary>
        /// Sends a message to start a reading settings from a determined device.
        /// </summary>
        /// <param name="device">The device to get settings.</param>
        void StartReadDeviceSettings(Device device);

        /// <summary>
        /// Sends a message to start a writing settings in a determined device.
        /// </summary>
        /// <param name="device">The device to which to apply changes.</param>
        /// <param name="newSettings">The new setttings.</param>
        /// <param name="oldSettings">The old setttings.</param>
        /// <param name="saveAll">Indicates whether to save all the device settings.</param>
        void StartWriteDeviceSettings(Device device, DeviceSettings newSettings, DeviceSettings oldSettings, bool? saveAll);
        
        /// <summary>
        /// Sends a message to start a network scan from a determined device.
        /// </summary>
        /// <param name="device">The device to get status.</param>
        void StartNetworkScan(Device device);

        /// <summary>
        /// Sends a message to start download a chart record from a determined device.
        /// </summary>
        /// <param name="device">The device that is being downloaded.</param>
        void StartReadChartRecord(Device device);

        /// <summary>
        /// Sends a message to start reading a chart record between X date-time and Y date-time from a determined device.
        /// </summary>
        /// <param name="device">The device to download.</param>
        /// <param name="startDate">The start date to read.</param>
        /// <param name="endDate">The end date to read.</param>
        void StartReadChartRecord(Device device, DateTime startDate, DateTime endDate);

        /// <summary>
        /// Sends a message to start a reading the last X events from a determined device.
        /// </summary>
        /// <param name="device">The device to download.</param>
        /// <param name="numberSamples">Number of samples to download.</param>
        void StartReadChartRecord(Device device, int numberSamples);

        /// <summary>
        /// Sends a message to start download a graphical chart record from a determined device.
        /// </summary>
        /// <param name="device">The device that is being downloaded.</param>
        void StartReadGraphicalChartRecord(Device device);

        /// <summary>
        /// Sends a message to start reading a graphical chart record between X date-time and Y date-time from a determined device.
        /// </summary>
        /// <param name="device">The device to download.</param>
        /// <param name="startDate">The start date to read.</param>
        /// <param name="endDate">The end date to read.</param>
        void StartReadGraphicalChartRecord(Device device, DateTime startDate, DateTime endDate);

        /// <summary>
        /// Sends a message to cancel the current chart record transmission.
        /// </summary>
        /// <param name="device">The device that is being downloaded.</param>
        void CancelChartRecordTransmision(Device device);

        /// <summary>
        /// Sends a message to start reading a chart record live from a determined device.
        /// </summary>
        /// <param name="device">The device to download.</param>
        /// <param name="isFirstSample">Indicates whether is the first sample of the chart.</param>
        void StartReadChartRecordLive(Device device, bool isFirstSample = false);

        /// <summary>
        /// Sends a message to start saving function settings from a determined device.
        /// </summary>
        /// <param name="path">The path where it will save the .AST file.</param>
        void StartSaveFunctionSettings(string path);

        /// <summary>
        /// Sends a message to start restoring function settings into a determined device.
        /// </summary>
        /// <param name="path">The path where the AST file is located.</param>
        /// <param name="password">The device password.</param>
        void StartRestoreFunctionSettings(string path, int? password = -1);

        /// <summary>
        /// Sends a message to start stopping proagrammed isolate in a determined device.
        /// </summary>
        /// <param name="device">The device to stop programmed isolate.</param>
        /// <param name="programmedIsolate">The new programmedIsolate value.</param>
        void StartStopProgrammedIsolate(Device device, bool programmedIsolate);

        /// <summary>
        /// Sends a message to start relays latching in a determined device.
        /// </summary>
        /// <param name="device">The device to latch relays.</param>
        void LatchRelays(Device device);

        /// <summary>
        /// Sends a message to start setting the language text in a determined device.
        /// </summary>
        /// <param name="filePath">The file path of the language file.</param>
        void SetLanguageText(string filePath);

        /// <summary>
        /// Sends a message to start a firmware update in a determined device.
        /// </summary>
        /// <param name="device">The device to update firmware.</param>
        /// <param name="folderPath">The folder path where the BIN files are located.</param>
        /// <param name="autoReboot">Indicates whether it reboots automatically after upgrade.</param>
        /// <param name="mode">The upgrade mode (All, Detectors or Display).</param>
        void StartFirmwareUpgrade(Device device, string folderPath, bool autoReboot, UpgradeMode mode);

        /// <summary>
        /// Sends a message to start a firmware update in a determined device and a determinated release.
        /// </summary>
        /// <param name="device">The device to update firmware.</param>
        /// <param name="folderPath">The folder path where the BIN files are located.</param>
        /// <param name="release">The release type to update.</param>
        /// <param name="autoReboot">Indicates whether it reboots automatically after upgrade.</param>
        /// <param name="mode">The upgrade mode (All, Detectors or Display).</param>
        void StartFirmwareUpgrade(Device device, string folderPath, Release release, bool autoReboot, UpgradeMode mode);

        /// <summary>
        /// Sends a message to cancel the current firmware update.
        /// </summary>
        void CancelFirmwareUpgrade();

        /// <summary>
        /// Resets the state of the core.
        /// </summary>
        void ResetState();
        
        /// <summary>
        /// Checks whether there are pending changes by settings received and new settings.
        /// </summary>
        /// <param name="device">The device to check if there are changes.</param>
        /// <param name="newSettings">The new settings.</param>
        /// <param name="oldSettings">The old settings.</param>
        /// <returns>True if there are changes, False if not.</returns>
        bool ArePendingSettingsChanges(Device device, DeviceSettings newSettings, DeviceSettings oldSettings);
    }
}
