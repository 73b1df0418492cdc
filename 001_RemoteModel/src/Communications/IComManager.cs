namespace RemoteModel.Communications
{
    using System;
    using System.Net;


    /// <summary>
    /// Interface for ComManager.
    /// </summary>
    public interface IComManager
    {
        /// <summary>
        /// Gets a value indicating whether the manager is connected.
        /// </summary>
        bool IsConnected
        {
            // This interface does not implement INotifyPropertyChanged, so a change in this value
            // is reported only through the ConnectedChanged event.
            get;
        }

        /// <summary>
        /// Gets a value indicating whether the connection between detector and display is RS-485.
        /// </summary>
        bool IsRS485Connection
        {
            // Read-only here. The value is decided by the manager and cannot be forced by callers
            // through this interface.
            get;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the manager shall continue sending heartbeats.
        /// </summary>
        bool ShallContinueHeartbeat
        {
            // This is the only property on this interface with a setter. Assigning it is a request
            // to the manager, not a report of whether heartbeats are being sent.
            get; set;
        }
        
        /// <summary>
        /// Gets the type of connection between detector and display.
        /// </summary>
        DeviceConnection DeviceConnectionType
        {
            // DeviceConnection has only two values, Multisense and Telrovex, so every connection
            // is reported as one of them.
            get;
        }

        /// <summary>
        /// Gets the type of display between detector and display.
        /// </summary>
        byte DisplayType
        {
            // This is a raw byte rather than an enum, so its values are not range-checked at this
            // level.
            get;
        }

        /// <summary>
        /// Connects to a specified COM port.
        /// </summary>
        /// <param name="comPort">Name of COM port to open.</param>
        void ConnectSerialPort(string comPort);

        /// <summary>
        /// Starts AspirationCommunications with a serial connection mode between PC and CMD board.
        /// </summary>
        /// <param name="comPort">Name of com port.</param>
        void ConnectSerial(string comPort);

        /// <summary>
        /// Starts AspirationCommunications with a USB connection mode between PC and CMD board.
        /// </summary>
        /// <param name="comPort">Name of com port.</param>
        void ConnectUSB(string comPort);

        /// <summary>
        /// Starts AspirationCommunications with a Ethernet connection mode between PC and CMD board.
        /// </summary>
        /// <param name="ipAddress">IP address of the device.</param>
        /// <param name="tcpPort">TCP port of the device.</param>
        /// <param name="isModulaser">Indicates whether the connection type is Ethernet modulaser.</param>
        void ConnectEthernet(IPAddress ipAddress, int tcpPort, bool isModulaser = true);

        /// <summary>
        /// Starts AspirationCommunications with a Ethernet connection mode with a Ethernet emulated CMD board.
        /// </summary>
        /// <param name="ipAddress">IP address of the CMD.</param>
        /// <param name="tcpPort">TCP port of the CMD.</param>
        void ConnectSimulator(IPAddress ipAddress, int tcpPort);

        /// <summary>
        /// Starts AspirationCommunications with a bluetooth connection mode between PC and CMD board.
        /// </summary>
        /// <param name="deviceName">The device name.</param>
        void ConnectBluetooth(string deviceName);

        /// <summary>
        /// Disconnects from a specified COM port.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Starts listening the communications bus.
        /// </summary>
        void Listen();

        /// <summary>
        /// Stops listening the communications bus.
        /// </summary>
        void StopListen();

        /// <summary>
        /// Reconnect to a specified IP.
        /// </summary>
        /// <param name="ip">IP address of the device.</param>
        /// <param name="tcpPort">TCP port of the device.</param>
        void Reconnect(IPAddress ip, int tcpPort);

        /// <summary>
        /// Sends a SenseNET message to a destination specified on the message.
        /// </summary>
        /// <param name="message">SenseNET message.</param>
        void SendSenseNETMessage(byte[] message);

        /// <summary>
        /// Checks if there any incoming message.
        /// </summary>
        void CheckIncomingMessages();

        /// <summary>
        /// Occurs when the connection state has changed.
        /// </summary>
        event EventHandler<ConnectionEventArgs> ConnectedChanged;

        /// <summary>
        /// Occurs when a SenseNET message has been received.
        /// </summary>
        event EventHandler<MessageExchangedEventArgs> SenseNETMessageReceived;

        /// <summary>
        /// Occurs when a SenseNET message has been sent.
        /// </summary>
        event EventHandler<MessageExchangedEventArgs> SenseNETMessageSent;

        /// <summary>
        /// Occurs when a PCI message has been received.
        /// </summary>
        event EventHandler<MessageExchangedEventArgs> PCIMessageReceived;

        /// <summary>
        /// Occurs when a PCI message has been sent.
        /// </summary>
        event EventHandler<MessageExchangedEventArgs> PCIMessageSent;

        /// <summary>
        /// Occurs when a listen session has changed.
        /// </summary>
        event EventHandler<ListenSessionEventArgs> ListenSessionChanged;
    }
}
