using System;

namespace RemoteSW
{
    /// <summary>
    /// What a window request asks for.
    /// </summary>
    public enum WindowAction
    {
        Open,
        Close
    }

    /// <summary>
    /// The windows a view model can ask to open or close.
    /// </summary>
    public enum RemoteWindowType
    {
        About,
        CommunicationSettings,
        DeviceSettings,
        BusViewer,
        SelectedChartMode,
        EventLog,
        SelectedEventLogMode,
        Histogram,
        Scan,
        Language,
        Relays,
        /// <summary>
        /// The chart record window, which the chart mode chooser opens.
        /// </summary>
        ChartRecord
    }

    /// <summary>
    /// A request from a view model to open or close a window, for the device at DeviceAddress
    /// (0 when the window is not about one device).
    /// </summary>
    public class WindowActionEventArgs : EventArgs
    {
        public WindowAction Action { get; private set; }
        public RemoteWindowType Window { get; private set; }
        /// <summary>
        /// Open: show the window as a dialog (only the communication settings ask for it).
        /// </summary>
        public bool IsModal { get; private set; }
        public byte DeviceAddress { get; private set; }

        public WindowActionEventArgs(WindowAction action, RemoteWindowType window, bool isModal, byte deviceAddress = 0)
        {
            Action = action;
            Window = window;
            IsModal = isModal;
            DeviceAddress = deviceAddress;
        }
    }
}
