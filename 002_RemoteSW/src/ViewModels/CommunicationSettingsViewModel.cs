/*
 * Holds the connection form for the communication settings window and turns the user's choice into
 * one of the core's connect calls. The fields are copied from the core's ConnectionInfo once, in
 * the constructor, and the chosen ConnectionType later picks which fields a connect uses. Connect
 * and Disconnect only start core jobs; OnCoreStateChanged re-queries both commands, and
 * OnOperationFinished closes the window when CheckFinished accepts a finished Connecting job.
 */
using System;
using System.IO.Ports;
using System.Net;
using Microsoft.Practices.Prism.Commands;
using RemoteModel.Communications;
using RemoteModel.Core;
using RemoteSW.Languages;

namespace RemoteSW.ViewModels
{
    /// <summary>
    /// Backs the connection window: the link type and its port or address, Connect and Disconnect
    /// through the core. The fields start from the core's last connection. A connect that succeeds
    /// closes the window; one that fails reports its error and leaves the window open.
    /// </summary>
    public class CommunicationSettingsViewModel : CoreJobViewModel
    {
        private ConnectionType _connectionType;
        private string _comPort;
        private string _ipAddress;
        private int _tcpPort;
        /// <summary>
        /// Not copied from ConnectionInfo, so it starts at 0 each time a view model is built.
        /// </summary>
        private int _password;

        public ConnectionType[] ConnectionTypes
        {
            get
            {
                // A new array on each read; it lists the same types that the switch in Connect
                // handles.
                return new[] { ConnectionType.USB, ConnectionType.Serial, ConnectionType.Ethernet, ConnectionType.EthernetConverter, ConnectionType.Bluetooth };
            }
        }

        public ConnectionType ConnectionType
        {
            get { return _connectionType; }
            set { SetProperty(ref _connectionType, value); }
        }

        public string[] ComPorts
        {
            // Reads the system's current port names on each get, so a rebinding sees ports added
            // since.
            get { return SerialPort.GetPortNames(); }
        }

        /// <summary>
        /// The COM port for USB and serial links; for Bluetooth, the device name.
        /// </summary>
        public string ComPort
        {
            get { return _comPort; }
            set { SetProperty(ref _comPort, value); }
        }

        public string IpAddress
        {
            get { return _ipAddress; }
            set { SetProperty(ref _ipAddress, value); }
        }

        public int TcpPort
        {
            get { return _tcpPort; }
            set { SetProperty(ref _tcpPort, value); }
        }

        /// <summary>
        /// The access code for USB and Ethernet (Multisense) links.
        /// </summary>
        public int Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        public DelegateCommand ConnectCommand { get; private set; }
        public DelegateCommand DisconnectCommand { get; private set; }

        public CommunicationSettingsViewModel(ICore core, ITranslator translator)
            : base(core, translator)
        {
            _connectionType = _core.ConnectionInfo.Type;
            _comPort = _core.ConnectionInfo.COMPortName;
            _ipAddress = (_core.ConnectionInfo.IPAddress ?? IPAddress.Loopback).ToString();
            _tcpPort = _core.ConnectionInfo.TCPPort;

            // Connect is possible only when disconnected and Disconnect in every other state, so
            // the two commands are never enabled together.
            ConnectCommand = new DelegateCommand(Connect, () => _core.CurrentState == MainState.Disconnected);
            DisconnectCommand = new DelegateCommand(Disconnect, () => _core.CurrentState != MainState.Disconnected);
        }

        private void Connect()
        {
            try
            {
                TryStart(() =>
                {
                    // Only USB and Ethernet pass the password; USB, Serial and Bluetooth use
                    // ComPort, and both Ethernet types use IpAddress and TcpPort.
                    switch (ConnectionType)
                    {
                        case ConnectionType.USB:
                            _core.ConnectUSB(ComPort, Password);
                            break;
                        case ConnectionType.Serial:
                            _core.ConnectSerial(ComPort);
                            break;
                        case ConnectionType.Ethernet:
                            // An address text such as "abc" makes IPAddress.Parse throw
                            // FormatException, which, on reaching the catch below, is shown as an
                            // error message.
                            _core.ConnectEthernet(IPAddress.Parse(IpAddress), TcpPort, Password);
                            break;
                        case ConnectionType.EthernetConverter:
                            _core.ConnectEthernetConverter(IPAddress.Parse(IpAddress), TcpPort);
                            break;
                        case ConnectionType.Bluetooth:
                            _core.ConnectBluetooth(ComPort);
                            break;
                    }
                });
            }
            catch (FormatException ex)
            {
                OnError(new ErrorMessageEventArgs(ex.Message));
            }
        }

        private void Disconnect()
        {
            // The window closes as soon as TryStart returns true, not when the disconnect job
            // finishes.
            if (TryStart(_core.Disconnect))
                DoOK();
        }

        protected override void OnCoreStateChanged()
        {
            ConnectCommand.RaiseCanExecuteChanged();
            DisconnectCommand.RaiseCanExecuteChanged();
        }

        protected override void OnOperationFinished(OperationFinishedEventArgs e)
        {
            // Only a Connecting job that CheckFinished accepts closes the window; other finished
            // jobs are ignored here.
            if (e.Operation == MainState.Connecting && CheckFinished(e))
                DoOK();
        }
    }
}
