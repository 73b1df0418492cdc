/*
 * Opens or re-opens the link to a device and reports when that link comes up or fails. Start arms
 * the connection timer and either reconnects to a given address and port or calls the IComManager
 * connect method that matches the connection type. HandleConnectionChanged then finishes the
 * operation. On a live link it stops the timer and reports success, asking for the initial
 * sequence when the event carries a display address. On a down link it reports the event's error.
 * If the timer expires while still waiting, the operation finishes with a physical-connection
 * error.
 */
namespace RemoteModel.Core
{
    using Communications;
    using Exceptions;
    using Helpers;
    using System.Net;

    public class ConnectingOperation : BaseOperation
    {
        /// <summary>
        /// Chooses which connect call Start makes; it is not consulted when _reconnect is true.
        /// </summary>
        private ConnectionType _connectionType;
        private IPAddress _ip;
        private int _tcpPort;
        /// <summary>
        /// Port name used for USB, serial and Bluetooth links.
        /// </summary>
        private string _comPort;
        /// <summary>
        /// Every constructor sets this to WaitingForConnection and nothing in this class changes
        /// it, so only the WaitingForConnection branches act.
        /// </summary>
        private ConnectionState _connState;
        private bool _reconnect;

        #region Constructors

        /// <summary>
        /// Address-based constructor for the Ethernet and EthernetConverter types; _comPort is left
        /// null.
        /// </summary>
        public ConnectingOperation(IPAddress ip, int tcpPort, ConnectionType type, ITimer timeoutTimer, IComManager comManager)
        {
            Operation = MainState.Connecting;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _connState = ConnectionState.WaitingForConnection;
            this._connectionType = type;
            this._ip = ip;
            this._tcpPort = tcpPort;
            this._reconnect = false;
        }

        /// <summary>
        /// Port-based constructor for USB, Serial and Bluetooth; _ip stays null and _tcpPort stays
        /// 0.
        /// </summary>
        public ConnectingOperation(string comPort, ConnectionType type, ITimer timeoutTimer, IComManager comManager)
        {
            Operation = MainState.Connecting;
            this._comManager = comManager;
            this._timeoutTimer = timeoutTimer;
            this._connectionType = type;
            this._comPort = comPort;
            this._connState = ConnectionState.WaitingForConnection;
            this._reconnect = false;
        }

        /// <summary>
        /// Construct a Connection Operation for an alternativeIP in the new display.
        /// </summary>
        /// <param name="ip">New Ip</param>
        /// <param name="tcpPort">TcpPort</param>
        /// <param name="reconnect">Indicates whether the system needs to disconnect the client to reconnect to the specified parameters</param>
        public ConnectingOperation(IPAddress ip, int tcpPort, ITimer timeoutTimer, IComManager comManager, bool reconnect)
        {
            Operation = MainState.Connecting;
            this._comManager = comManager;
            this._timeoutTimer = timeoutTimer;
            this._connState = ConnectionState.WaitingForConnection;
            this._reconnect = reconnect;
            this._ip = ip;
            this._tcpPort = tcpPort;
        }

        #endregion

        #region Public Methods: Start, Handlers...

        #region Overriden Methods

        public override void Start()
        {
            // Uses Timeouts.Connection rather than ResponseTimeout; both branches of
            // HandleConnectionChanged stop it.
            _timeoutTimer.Start(Timeouts.Connection);
            if (this._reconnect)
            {
                this._comManager.Reconnect(this._ip, this._tcpPort);
            }
            else
            {
                switch (this._connectionType)
                {
                    case ConnectionType.USB:
                        this._comManager.ConnectUSB(this._comPort);
                        break;
                    case ConnectionType.Serial:
                        this._comManager.ConnectSerial(this._comPort);
                        break;
                    case ConnectionType.Ethernet:
                        // The final argument, true here and false for the converter, is the only
                        // difference between a direct Ethernet link and an Ethernet converter.
                        this._comManager.ConnectEthernet(this._ip, this._tcpPort, true);
                        break;
                    case ConnectionType.EthernetConverter:
                        this._comManager.ConnectEthernet(this._ip, this._tcpPort, false);
                        break;
                    case ConnectionType.Bluetooth:
                        this._comManager.ConnectBluetooth(this._comPort);
                        break;
                }
            }
        }

        public override void HandleConnectionChanged(ConnectionEventArgs e)
        {
            // The outcome is read from the manager's IsConnected, not from the event args.
            if (_comManager.IsConnected)
            {
                switch (this._connState)
                {
                    case ConnectionState.WaitingForConnection:
                        _timeoutTimer.Stop();
                        // A display address in the event selects the overload that sets
                        // StartInitialSequence to true.
                        if (e.DisplayAddress != null)
                        {
                            OnOperationFinished(MainState.Connecting, true);
                        }
                        else
                        {
                            OnOperationFinished(MainState.Connecting);
                        }
                        DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "HandleConnectionChanged", "Timeout timer stopped in conncetion handler.");
                        break;
                    case ConnectionState.WaitingForDisconnection:
                        break;
                }
            }
            else
            {
                // Any change that leaves the link down ends this attempt, passing e.Error on as
                // the cause.
                _timeoutTimer.Stop();
                OnOperationFinished(MainState.Connecting, e.Error);
            }
        }

        public override void HandleTimeoutExpired()
        {
            // Only the WaitingForConnection state reports; in any other state the expiry passes
            // silently.
            switch (_connState)
            {
                case ConnectionState.WaitingForConnection:
                    OnOperationFinished(Operation, new ConnectingRemoteModelException(ConnectingRemoteModelException.ErrorType.OtherPhysicalException, "The communication between the PC and the device can not be established."));
                    break;
            }
        }
        #endregion
        #endregion
    }
}
