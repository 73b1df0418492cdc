/*
 * Bytes from the link are read by the 100 ms polling timer, joined with the leftover of the
 * previous read, and cut into frames: SenseNET frames go straight to SenseNETMessageReceived, and
 * PCI frames go through ProcessPCIMessage. In PCI mode each request (session open, send, listen,
 * heartbeat, close) is written, then _pciState and the timeout timer wait for its ACK or NACK. A
 * received PCI frame is what moves _pciState on. The heartbeat timer sends a heartbeat on each of
 * its ticks. A send made while a heartbeat ACK is awaited is queued and goes out when that ACK
 * arrives. Failure paths end in ManageUnexpectedDisconnection or a similar teardown, which closes
 * the link, nulls it and reports the change through ConnectedChanged.
 */
using System;
using System.Collections.Generic;
using Connection;
using SenseNET;
using PCInterfaceProtocol;
using RemoteModel.Helpers;
using RemoteModel.Core;
using RemoteModel.Exceptions;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Command = PCInterfaceProtocol.Command;

namespace RemoteModel.Communications
{
    /// <summary>
    /// Drives one connection at a time in one of two modes. Telrovex writes SenseNET bytes as they
    /// are. Multisense wraps each message in a PCI session, and _pciState records which reply is
    /// awaited. One timeout timer covers every PCI wait.
    /// </summary>
    public class ComManager : IComManager
    {
        #region Private Constants

        /// <summary>
        /// Interval of the polling timer. Each tick runs CheckIncomingMessages once, so received
        /// frames are handled at most 100 ms after their bytes arrive.
        /// </summary>
        private const int PollingTime = 100; //Miliseconds
        /// <summary>
        /// Interval of the heartbeat timer. ProcessPCIMessage, and each timeout expiry, calls Start
        /// on it again.
        /// </summary>
        private const int HeartbeatTime = 30000;//Miliseconds
        /// <summary>
        /// Used only as the initial capacity of _pendingMessages. The queue itself does not refuse
        /// more entries.
        /// </summary>
        private const int MaxPendingMessages = 1;

        #endregion //Private Constants

        #region Private Members

        /// <summary>
        /// Builds the serial, USB, Ethernet or Bluetooth connection that each Connect method stores
        /// in _connection.
        /// </summary>
        private IConnectionFactory _connectionFactory;
        /// <summary>
        /// Replaced by every Connect method and set to null by every teardown. Code that runs after
        /// a teardown meets null here.
        /// </summary>
        private IConnection _connection;
        private ITimer _pollingTimer;
        private ITimer _heartbeatTimer;
        /// <summary>
        /// One timer shared by every PCI wait. Each Start passes its own interval:
        /// connectionTimeout for session, listen and heartbeat waits, and sendTimeout for wrapped
        /// SenseNET messages.
        /// </summary>
        private ITimer _timeoutTimer;

        private bool _isConnected;
        /// <summary>
        /// Read by the IsConnected setter and passed to ConnectedChanged. Each failure path sets it
        /// before it assigns IsConnected, so the event carries the new error.
        /// </summary>
        private Exception LastError;
        /// <summary>
        /// Chooses which ConnectedChanged overload the IsConnected setter raises. It is true only
        /// after a PCI session has been accepted.
        /// </summary>
        private bool _isMSConnecting;
        /// <summary>
        /// Set to true only by ConnectSerialPort. While it is true, assigning IsConnected raises no
        /// ConnectedChanged event at all. Connect clears it.
        /// </summary>
        private bool _isRS485Connection;
        
        /// <summary>
        /// The one PCI reply now awaited. ProcessPCIMessage and HandleTimeoutTimerTick decide what
        /// an incoming frame or an expiry means by reading it.
        /// </summary>
        private PCIState _pciState;
        private DeviceConnection _deviceConnectionType;
        /// <summary>
        /// Tail of received bytes that did not yet form a complete frame, kept between polls and
        /// put in front of the next read. It starts empty, so the first read stands alone.
        /// </summary>
        private byte[] _unusedBytes;
        /// <summary>
        /// SenseNET payload of the last wrapped send. An ACK reports it through
        /// SenseNETMessageSent, and a NACK reports it back through SenseNETMessageReceived with the
        /// NACK code.
        /// </summary>
        private byte[] _lastSentSNMessage;
        /// <summary>
        /// Holds SenseNET messages sent while a heartbeat ACK is awaited. It is drained in
        /// ProcessPCIMessage when that ACK arrives.
        /// </summary>
        private Queue<byte[]> _pendingMessages;
        
        // -v- Info for MultiSense connections

        private byte _displayAddress;
        /// <summary>
        /// This and its neighbours are filled by DecodeAcceptedMsg when the session starts. The
        /// setter then passes them through ConnectedChanged.
        /// </summary>
        private byte _displayType;
        private byte _protocolVersion;

        // -^- Info for MultiSense connections

        private const int connectionTimeout = Timeouts.DefaultPCI;// 8 seconds.
        /// <summary>
        /// Used only when waiting for the ACK of a wrapped SenseNET message. Every other PCI wait
        /// uses connectionTimeout.
        /// </summary>
        private const int sendTimeout = Timeouts.SendSNThroughPCI;// 15 seconds.

        #endregion //Private Members
        
        #region IComManager Members

        /// <summary>
        /// When false, heartbeat ticks return without writing anything. The heartbeat timer itself
        /// keeps running.
        /// </summary>
        public bool ShallContinueHeartbeat { get; set; }
        public bool IsShortPollAvailable { get; set; }
        public bool IsRS485Connection { get { return _isRS485Connection; } }

        /// <summary>
        /// Assigning this raises ConnectedChanged on every set, even when the value does not
        /// change, unless the link is the RS485 serial port.
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                // Guards only the field update. The notification below runs whether or not the
                // value changed.
                if (_isConnected != value)
                {
                    _isConnected = value;
                }

                if (!_isRS485Connection)
                {
                    // After an accepted PCI session the event carries the display address, type
                    // and protocol version. In every other case it carries LastError.
                    if (_isMSConnecting)
                    {
                        OnConnectedChanged(_displayAddress, _displayType, _protocolVersion);
                    }
                    else
                    {
                        OnConnectedChanged(LastError);
                    }
                }
            }
        }

        public DeviceConnection DeviceConnectionType { get { return _deviceConnectionType; } }
        public byte DisplayType { get { return _displayType; } }

        public event EventHandler<ConnectionEventArgs> ConnectedChanged;
        public event EventHandler<MessageExchangedEventArgs> SenseNETMessageReceived;
        public event EventHandler<MessageExchangedEventArgs> SenseNETMessageSent;
        public event EventHandler<MessageExchangedEventArgs> PCIMessageReceived;
        public event EventHandler<MessageExchangedEventArgs> PCIMessageSent;
        public event EventHandler<ListenSessionEventArgs> ListenSessionChanged;

        #endregion //IComManager Members

        #region Constructors

        /// <summary>
        /// All three timers are injected. The polling and heartbeat intervals are fixed here, and
        /// the timeout interval is given at each Start.
        /// </summary>
        public ComManager(IConnectionFactory connectionFactory, ITimer pollingTimer, ITimer timeoutTimer, ITimer heartbeatTimer)
        {
            _connectionFactory = connectionFactory;

            _pollingTimer = pollingTimer;
            _pollingTimer.Interval = PollingTime;
            _pollingTimer.Tick += HandlePollingTimerTick;

            _heartbeatTimer = heartbeatTimer;
            _heartbeatTimer.Interval = HeartbeatTime;
            _heartbeatTimer.Tick += HandleHeartbeatTimerTick;

            // The capacity argument only pre-sizes the queue.
            _pendingMessages = new Queue<byte[]>(MaxPendingMessages);

            _timeoutTimer = timeoutTimer;
            _timeoutTimer.Tick += HandleTimeoutTimerTick;

            _unusedBytes = new byte[0];
            _pciState = PCIState.Idle;
            _isMSConnecting = false;
            // Runs the setter, but no handler can be subscribed yet, so OnConnectedChanged raises
            // nothing.
            IsConnected = false;
            _lastSentSNMessage = null;
            LastError = null;

            IsShortPollAvailable = false;
            ShallContinueHeartbeat = true;

            _isRS485Connection = false;
        }

        #endregion Constructors

        #region Connection Methods

        /// <summary>
        /// Unlike Connect, this path marks the link as RS485, so its connection changes raise no
        /// ConnectedChanged event, and it sends no PCI session request.
        /// </summary>
        public void ConnectSerialPort(string comPort)
        {
            try
            {
                _connection = _connectionFactory.CreateSerial(comPort);
                _deviceConnectionType = DeviceConnection.Telrovex;

                // If Close or Open throws, the catch below runs before the polling timer starts
                // and before the RS485 flag is set.
                _connection.Close();
                _connection.Open();

                _pollingTimer.Start();

                // Set before IsConnected, so the setter sees an RS485 link and raises no event for
                // this success.
                _isRS485Connection = true;
                IsConnected = true;

                // -v- Clear Pending Messages
                _pendingMessages.Clear();
                // -^- Clear Pending Messages
            }
            catch (Exception)
            {
                // If the exception came before the flag was set and the flag is still false from
                // an earlier link, this assignment raises ConnectedChanged with this error.
                LastError = new ConnectingRemoteModelException("IOException while openning port.");
                IsConnected = false;

                DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "Connect", "IOException while openning port.");
            }
        }

        /// <summary>
        /// Same mode as ConnectSerialPort, but it goes through Connect, so ConnectedChanged is
        /// raised, and it then writes a fixed SenseNET activation frame.
        /// </summary>
        public void ConnectSerial(string comPort)
        {
            _connection = _connectionFactory.CreateSerial(comPort);
            _deviceConnectionType = DeviceConnection.Telrovex;

            // Connect catches its own errors. The write below is attempted even when the open
            // failed, and any write error is handled inside SendSenseNETMessage.
            Connect();

            // Send Sense Net version Activation message
            byte[] message = { 0x3E, 0x80, 0x50, 0x30, 0x30, 0x34, 0x32, 0x39, 0x36, 0x64, 0x38, 0x33, 0x0D };
            // This goes out raw, not PCI-wrapped, because the type was just set to Telrovex.
            SendSenseNETMessage(message);
        }

        /// <summary>
        /// PCI mode: ConnectedChanged reports success only after the display accepts the session,
        /// or reports failure when the 8 s timeout expires.
        /// </summary>
        public void ConnectUSB(string comPort)
        {
            _connection = _connectionFactory.CreateUSB(comPort);
            _deviceConnectionType = DeviceConnection.Multisense;

            Connect();
        }

        /// <summary>
        /// When isModulaser is true the link uses a PCI session (Multisense). When it is false, raw
        /// SenseNET bytes are sent (Telrovex).
        /// </summary>
        public void ConnectEthernet(IPAddress ipAddress, int tcpPort, bool isModulaser = true)
        {
            _connection = _connectionFactory.CreateEthernet(ipAddress, tcpPort);
            // Example: ConnectEthernet(ip, port, false) uses raw SenseNET over TCP, the same as
            // ConnectSimulator.
            _deviceConnectionType = isModulaser ? DeviceConnection.Multisense : DeviceConnection.Telrovex;

            Connect();
        }

        //For test only
        public void ConnectSimulator(IPAddress ipAddress, int tcpPort)
        {
            // Always raw SenseNET, with no PCI session.
            _connection = _connectionFactory.CreateEthernet(ipAddress, tcpPort);
            _deviceConnectionType = DeviceConnection.Telrovex;

            Connect();
        }

        public void ConnectBluetooth(string deviceName)
        {
            // Raw SenseNET mode, with the connection reported at once.
            _connection = _connectionFactory.CreateBluetooth(deviceName);
            _deviceConnectionType = DeviceConnection.Telrovex;

            Connect();
        }

        /// <summary>
        /// The display now answers at a new address: the old link is dropped without closing its
        /// session, and a Multisense session is opened at the new address.
        /// </summary>
        public void Reconnect(IPAddress ip, int tcpPort)
        {
            // All timers are stopped before the close, so no poll, heartbeat or timeout tick uses
            // the old connection during the switch.
            _pollingTimer.Stop();
            _heartbeatTimer.Stop();
            _timeoutTimer.Stop();
            _connection.Close();

            // Always opens a PCI session, because isModulaser is passed as true.
            ConnectEthernet(ip, tcpPort, true);
        }

        /// <summary>
        /// Precondition: _connection and _deviceConnectionType are set. Telrovex reports connected
        /// at once. Multisense reports connected only when CommunicationSessionStarted arrives
        /// within 8 s. Otherwise the timeout handler reports the failure.
        /// </summary>
        private void Connect()
        {
            try
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "Connect", "Connecting...");

                // Every Connect path clears the RS485 flag, so later IsConnected changes raise
                // ConnectedChanged again.
                _isRS485Connection = false;

                if (_deviceConnectionType == DeviceConnection.Telrovex)
                {
                    // On a failure in Close or Open, control goes to the matching catch, where
                    // IsConnected becomes false and LastError explains why.
                    _connection.Close();
                    _connection.Open();

                    // Polling must run so that incoming SenseNET frames are read. Nothing else
                    // reads the connection.
                    _pollingTimer.Start();

                    _isMSConnecting = false;
                    // Raises ConnectedChanged with LastError, because _isMSConnecting is false.
                    IsConnected = true;

                    // -v- Clear Pending Messages
                    _pendingMessages.Clear();
                    // -^- Clear Pending Messages
                }
                else
                {
                    // The PCI path does not touch IsConnected here. The success report comes from
                    // ProcessPCIMessage.
                    _connection.Close();
                    _connection.Open();

                    // Started before the session request is written, so the next ticks pick up the
                    // CommunicationSessionStarted reply.
                    _pollingTimer.Start();

                    // -v- Clear Pending Messages
                    _pendingMessages.Clear();
                    // -^- Clear Pending Messages

                    // MultiSense connection
                    byte[] openCommunicationSessionMsg = PCIProtocol.CreateOpenCommunicationSessionMsg(SessionAccessLevel.Technician);
                    // Written directly rather than through EncapsulateSenseNETToPCIAndSend, so
                    // _lastSentSNMessage and the heartbeat timer are left as they are.
                    _connection.WriteData(openCommunicationSessionMsg);
                    OnPCIMessageSent(openCommunicationSessionMsg);
                    // ProcessPCIMessage accepts CommunicationSessionStarted only in this state. A
                    // session reply that arrives in any other state is ignored.
                    _pciState = PCIState.WaitingForConnectionAccepted;

                    // -v- Timeout to connect
                    _timeoutTimer.Start(connectionTimeout);
                    // -^- Timeout to connect
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Each catch sets LastError and clears _isMSConnecting before assigning
                // IsConnected, so the setter raises the error overload with this error.
                LastError = new ConnectingRemoteModelException("UnauthorizedAccessException while openning port.");
                _isMSConnecting = false;
                IsConnected = false;

                DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "Connect", "UnauthorizedAccessException while openning port.");
            }
            catch (USBIOException usbIOException)
            {
                LastError = new ConnectingRemoteModelException(ConnectingRemoteModelException.ErrorType.USBIOException,"The communication between the PC and the device can not be established.");
                _isMSConnecting = false;
                IsConnected = false;

                DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "Connect", "IOException while openning port." + usbIOException.Message);
            }
            catch (System.IO.IOException)
            {
                LastError = new ConnectingRemoteModelException("IOException while openning port.");
                _isMSConnecting = false;
                IsConnected = false;

                DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "Connect", "IOException while openning port.");
            }
            catch (Exception ex)
            {
                // Fallback for any other failure during Close, Open, the write or the timer start.
                // The exception text is kept in the message.
                LastError = new ConnectingRemoteModelException("Open Connection exception. Exception type: " + ex.Message);
                _isMSConnecting = false;
                IsConnected = false;

                DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "Connect", "Open Connection exception. Exception type: " + ex.Message);
            }
        }

        /// <summary>
        /// Telrovex tears down at once. Multisense only sends the close request. The teardown
        /// happens when the ACK reaches ProcessPCIMessage.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "Disconnect", "Disconnecting...");

                if (_deviceConnectionType == DeviceConnection.Telrovex)
                {
                    // The connection is closed before the timers stop, and a tick that is already
                    // queued can still run against it.
                    _connection.Close();
                    _pollingTimer.Stop();
                    _heartbeatTimer.Stop();
                    // After this, a send finds _connection null. The resulting exception ends in
                    // ManageUnexpectedDisconnection, which checks for null.
                    _connection = null;
                    _isMSConnecting = false;
                    IsConnected = false;
                }
                else
                {
                    // Only the request is sent here. If no ACK arrives within 8 s, the timeout
                    // handler only ends the wait and restarts the heartbeat, and the link stays
                    // open.
                    byte[] pciCloseCommMsg = PCInterfaceProtocol.PCIProtocol.CreateCloseCommunicationSessionMsg();
                    _connection.WriteData(pciCloseCommMsg);
                    OnPCIMessageSent(pciCloseCommMsg);
                    _pciState = PCIState.WaitingForDisconnectionACK;

                    // -v- Timeout to connect
                    _timeoutTimer.Start(connectionTimeout);
                    // -^- Timeout to connect
                }
            }
            catch (Exception ex)
            {
                // A failed close write is treated as a lost link, so the connection is torn down
                // here rather than on an ACK.
                ManageUnexpectedDisconnection(ex.Message, ex.StackTrace);
            }            
        }

        /// <summary>
        /// Common teardown for write, read and heartbeat failures. It wraps the message in a
        /// CommunicationRemoteModelException and reports the link as down.
        /// </summary>
        private void ManageUnexpectedDisconnection(string exceptionMessage, string stackTrace)
        {
            LastError = new CommunicationRemoteModelException(exceptionMessage);

            // The null checks let this run after an earlier teardown has already cleared
            // _connection.
            if (_connection != null)
            {
                _connection.Close();
            }

            if (_pollingTimer != null)
            {
                _pollingTimer.Stop();
            }

            _heartbeatTimer.Stop();
            _connection = null;
            // Cleared before IsConnected, so the event carries LastError instead of display info.
            _isMSConnecting = false;
            IsConnected = false;

            DebugTrace.WriteLine(DebugTrace.TraceType.Exception, this.ToString(), "ManageUnexpectedDisconnection", "Exception in Disconnect method. Exception message: " + exceptionMessage + "\n Stack: " + stackTrace);
        }

        #endregion //Connection Methods

        #region Communication Protocol Methods

        /// <summary>
        /// Runs when the current PCI wait expires. Only a connection that never started is closed
        /// here, and a missing heartbeat ACK is handed to ManageUnexpectedDisconnection. Every
        /// other state only ends the wait.
        /// </summary>
        private void HandleTimeoutTimerTick(object sender, EventArgs e)
        {
            DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "HandleTimeoutTimerTick", "PCI: Timeout expired in PCI state: " + _pciState.ToString());

            // An expiry can still be delivered after Stop, as with a thread-pool timer. A tick for
            // a wait that already ended is ignored.
            if (!_timeoutTimer.IsEnabled)
                return;

            // -v- Stop Timer
            _timeoutTimer.Stop();
            // Each expiry starts the heartbeat timer again. The WaitingForConnectionAccepted case
            // stops it again, because that link is closed.
            _heartbeatTimer.Start();
            // -^- Stop Timer

            switch (_pciState)
            {
                case PCIState.Idle:
                    break;
                // The session never started, so the connection is closed and reported as failed.
                case PCIState.WaitingForConnectionAccepted:
                    // Set before IsConnected so ConnectedChanged reports this connecting error.
                    LastError = new ConnectingRemoteModelException(ConnectingRemoteModelException.ErrorType.OtherPhysicalException, "The communication between the PC and the device can not be established.");
                    _connection.Close();
                    _pollingTimer.Stop();
                    _heartbeatTimer.Stop();
                    _connection = null;
                    _isMSConnecting = false;
                    IsConnected = false;

                    DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "HandleTimeoutTimerTick", "IOException while openning port.");
                    break;
                // For these states the wait simply ends. _pciState keeps its value until the next
                // heartbeat, send or listen request overwrites it.
                case PCIState.WaitingForDisconnectionACK:
                    break;
                case PCIState.WaitingForCommandACK:
                    break;
                case PCIState.WaitingForHearbeatACK:
                    // No heartbeat reply within connectionTimeout means the link is treated as
                    // lost and torn down.
                    ManageUnexpectedDisconnection("Timeout expired while waiting Hearbeat ACK response.", "HandleTimeoutTimerTick method case WaitingForHearbeatACK");
                    break;
                case PCIState.WaitingForListenACK:
                    break;
                case PCIState.WaitingForStopListenACK:
                    break;
                default:
                    DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "HandleTimeoutTimerTick", "Unexepected PCI level timeout received.");
                    break;
            }
        }

        private void HandlePollingTimerTick(object sender, EventArgs e)
        {   
            // Runs on whatever thread the injected polling timer raises Tick on.
            CheckIncomingMessages();
        }

        private void HandleHeartbeatTimerTick(object sender, EventArgs e)
        {
            try
            {
                //Is Multi Sense communication and for some reason we want to stop to send Heartbeat (i.e. flasing SW in MSU)
                if (ShallContinueHeartbeat == false)
                    return;

                // Send Hearbeat message
                byte[] heartbeatMsg = PCIProtocol.CreateHearbeat();
                // Written on every heartbeat tick, whatever _pciState currently is. The state is
                // then overwritten with WaitingForHearbeatACK.
                _connection.WriteData(heartbeatMsg);
                OnPCIMessageSent(heartbeatMsg);
                // From here until the ACK, SendSenseNETMessage queues messages instead of writing
                // them.
                _pciState = PCIState.WaitingForHearbeatACK;

                DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "HandleHeartbeatTimerTick", "PCI: Hearbeat PHYSICALLY sent. PCI State: " + _pciState.ToString());

                // -v- Timeout to receive Heartbeat ACK
                _timeoutTimer.Start(connectionTimeout);
                // -^- Timeout to receive Heartbeat ACK
            }
            catch (Exception ex)
            {
                ManageUnexpectedDisconnection(ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Public, so it can also be called outside the polling timer. It dispatches on the current
        /// mode and does nothing for an unknown mode.
        /// </summary>
        public void CheckIncomingMessages()
        {
            switch (DeviceConnectionType)
            {
                case DeviceConnection.Multisense:
                       CheckIncomingMultisenseMessages();
                    break;
                case DeviceConnection.Telrovex:
                       CheckIncomingTelrovexMessages();
                       break;
                default:
                    break;
            }
        }

        private void CheckIncomingMultisenseMessages()
        {
            try
            {
                // An empty read leaves _unusedBytes untouched, so a partial frame waits for the
                // next poll.
                byte[] newMessages = _connection.ReadData();
                if (newMessages.Length > 0)
                {
                    // Leftover bytes go first. Example: 3 leftover bytes and 10 new ones give a
                    // 13-byte buffer, with the leftover at indexes 0 to 2.
                    byte[] totalMessage = new byte[newMessages.Length + _unusedBytes.Length];
                    Array.Copy(_unusedBytes, totalMessage, _unusedBytes.Length);
                    Array.Copy(newMessages, 0, totalMessage, _unusedBytes.Length, newMessages.Length);

                    byte[] message;

                    // Each pass takes one frame off the front and stores the rest in _unusedBytes.
                    // Example: two frames and half of a third give two ProcessPCIMessage calls,
                    // and the half frame is kept.
                    while (PCIProtocol.IsCompleteMessage(totalMessage, out message, out _unusedBytes))
                    {
                        ProcessPCIMessage(message);
                        totalMessage = _unusedBytes;
                    }
                }
            }
            catch (SenseNETProtocolException)
            {
                // Unknown type of message
            }
            // -v- For communication with the Multisense 2.5 SW
            catch (Exception ex)
            {
                // Any error other than a SenseNET framing error, including one raised while a
                // frame is processed, tears the link down.
                ManageUnexpectedDisconnection(ex.Message, ex.StackTrace);
            }
            // -^- For communication with the Multisense 2.5 SW
        }

        /// <summary>
        /// Frames SenseNET messages. Only InvalidOperationException and IOException disconnect, and
        /// every other error is swallowed.
        /// </summary>
        private void CheckIncomingTelrovexMessages()
        {
            try
            {
                byte[] newMessages = _connection.ReadData();
                if (newMessages.Length > 0)
                {
                    byte[] totalMessage = new byte[newMessages.Length + _unusedBytes.Length];
                    Array.Copy(_unusedBytes, totalMessage, _unusedBytes.Length);
                    Array.Copy(newMessages, 0, totalMessage, _unusedBytes.Length, newMessages.Length);

                    byte[] messageReceived;

                    // Same buffer handling as the PCI path, but with SenseNET framing. Each
                    // complete frame is raised directly with no PCI processing.
                    while (SenseNETProtocol.IsCompleteMessage(totalMessage, out messageReceived, out _unusedBytes))
                    {
                        // A frame whose first byte is 0x00 loses that byte before it is raised.
                        // Example: a 6-byte frame starting with 0x00 is delivered as its last 5
                        // bytes.
                        if ((_deviceConnectionType == DeviceConnection.Telrovex) && (messageReceived[0] == (byte)0x00))
                        {
                            // Keepalive message -> Remove first byte
                            byte[] onlySNmessage = new byte[messageReceived.Length - 1];
                            Array.Copy(messageReceived, 1, onlySNmessage, 0, onlySNmessage.Length);
                            OnSenseNETMessageReceived(onlySNmessage);
                        }
                        else
                        {
                            OnSenseNETMessageReceived(messageReceived);
                        }
                        totalMessage = _unusedBytes;
                    }
                }
            }
            catch (SenseNETProtocolException)
            {
                // Unknown type of message
            }
            //Catch this exception to avoid delete unused bytes, which will crash afterwards SenseNetMessageReceived
            catch (InvalidOperationException ex)
            {
                ManageUnexpectedDisconnection(ex.Message, ex.StackTrace);
            }
            catch (System.IO.IOException ex)
            {
                // Read errors on the port count as a lost link.
                ManageUnexpectedDisconnection(ex.Message, ex.StackTrace);
            }
            catch (Exception)
            {
                // Do actually nothing
                // Avoid the exception raising inside the Timer Thread, which will cause the application to crash
            }
        }

        /// <summary>
        /// Handles one complete PCI frame. It raises the raw frame first, starts the heartbeat
        /// timer, then acts on the command according to the awaited reply in _pciState.
        /// </summary>
        private void ProcessPCIMessage(byte[] message)
        {
            OnPCIMessageReceived(message);

            // Start again HeartbeatTimer
            _heartbeatTimer.Start();

            PCInterfaceProtocol.Command commandReceived = PCIProtocol.MsgTypeReceived(message);
            switch (commandReceived)
            {
                case Command.SendMsgBetweenCompatibleDevices:
                    // SenseNET payloads are delivered only when no request is pending or when only
                    // a heartbeat is pending. During any other wait they are logged and dropped.
                    if ((_pciState == PCIState.Idle) || (_pciState == PCIState.WaitingForHearbeatACK))
                    {
                        // Ends the current wait. In WaitingForHearbeatACK, _pciState stays as it
                        // is, so the later heartbeat ACK is still matched.
                        _timeoutTimer.Stop();
                        OnSenseNETMessageReceived(PCIProtocol.DecodeSNMsgReceived(message));
                    }
                    else
                    {
                        DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "ProcessPCIMessage", "Unexepected SensenetMessageReceived received.");
                    }
                    break;
                case Command.CommunicationSessionStarted:
                    if (_pciState == PCIState.WaitingForConnectionAccepted)
                    {
                        _timeoutTimer.Stop();
                        _pciState = PCIState.Idle;
                        // Decoded before IsConnected is set, so the ConnectedChanged event carries
                        // the new display values.
                        PCIProtocol.DecodeAcceptedMsg(message, out _displayAddress, out _displayType, out _protocolVersion);
                        // Makes the setter raise the display-info overload instead of the error
                        // overload.
                        _isMSConnecting = true;
                        IsConnected = true;
                    }
                    break;
                case Command.Acknoledge:
                    switch (_pciState)
                    {
                        // For a wrapped send, SenseNETMessageSent is raised only here, with the
                        // payload stored when it was written.
                        case PCIState.WaitingForCommandACK:
                            DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "ProcessPCIMessage", "Expected ACK received.");
                            _timeoutTimer.Stop();
                            _pciState = PCIState.Idle;
                            OnSenseNETMessageSent(_lastSentSNMessage);
                            break;
                        case PCIState.WaitingForStopListenACK:
                            DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "ProcessPCIMessage", "Expected STOP LISTEN ACK received.");
                            _timeoutTimer.Stop();
                            _pciState = PCIState.Idle;
                            OnListenSessionChanged(false);
                            break;
                        case PCIState.WaitingForListenACK:
                            DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "ProcessPCIMessage", "Expected LISTEN ACK received.");
                            _timeoutTimer.Stop();
                            _pciState = PCIState.Idle;
                            OnListenSessionChanged(true);
                            break;
                        case PCIState.WaitingForDisconnectionACK:
                            DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "ProcessPCIMessage", "Expected DISCONNECTION ACK received.");
                            _timeoutTimer.Stop();
                            _pciState = PCIState.Idle;
                            // Disconnect only requested the close. The actual teardown and the
                            // report of the disconnected state happen on this ACK.
                            _connection.Close();
                            _pollingTimer.Stop();
                            _heartbeatTimer.Stop();
                            _connection = null;
                            _isMSConnecting = false;
                            IsConnected = false;
                            break;
                        case PCIState.WaitingForHearbeatACK:
                            DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "ProcessPCIMessage", "Expected HEARBEAT ACK received.");
                            _timeoutTimer.Stop();
                            // Sends the first queued message. EncapsulateSenseNETToPCIAndSend then
                            // moves the state to WaitingForCommandACK.
                            if (_pendingMessages.Count > 0)
                            {
                                byte[] messageToSend = _pendingMessages.Dequeue();
                                EncapsulateSenseNETToPCIAndSend(messageToSend);
                                // Any other queued messages are discarded. Example: two sends
                                // during one heartbeat wait result in only the first being
                                // written.
                                _pendingMessages.Clear();
                            }
                            else
                            {
                                _pciState = PCIState.Idle;
                            }
                            break;
                        default:
                            DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "ProcessPCIMessage", "Unexepected ACK received.");
                            break;
                    }
                    break;
                case Command.Nack:
                    // A NACK ends whatever wait was active. The code decides whether the last
                    // payload is reported back or the session is torn down.
                    DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "ProcessPCIMessage", "NACK received: " + PCIProtocol.DecodeNACKTypeReceived(message).ToString());
                    _timeoutTimer.Stop();
                    NACKErrorCode nackErrorCodeReceived = PCIProtocol.DecodeNACKTypeReceived(message);
                    switch (nackErrorCodeReceived)
                    {
                        case NACKErrorCode.InvalidPacketValueOrChecksum:
                            // Reports the NACK against the last wrapped payload, through the
                            // received event together with the code.
                            OnSenseNETMessageReceived(_lastSentSNMessage, NACKErrorCode.InvalidPacketValueOrChecksum);
                            break;
                        case NACKErrorCode.CommunicationSessionInconclusive:
                            // The session could not be set up, so the failure is reported as a
                            // connecting error with ErrorType.SessionException.
                            LastError = new ConnectingRemoteModelException(ConnectingRemoteModelException.ErrorType.SessionException, "The communication between the PC and the device can not be established.");
                            _connection.Close();
                            _pollingTimer.Stop();
                            _heartbeatTimer.Stop();
                            _connection = null;
                            _isMSConnecting = false;
                            IsConnected = false;
                            break;
                        case NACKErrorCode.SessionClose:
                            LastError = new CommunicationRemoteModelException("Session Closed.");
                            _connection.Close();
                            _pollingTimer.Stop();
                            _heartbeatTimer.Stop();
                            _connection = null;
                            _isMSConnecting = false;
                            IsConnected = false;
                            // Queued messages are cleared only if the closed session was waiting
                            // for a heartbeat ACK.
                            if (_pciState == PCIState.WaitingForHearbeatACK)
                            {
                                _pendingMessages.Clear();
                            }
                            break;
                        default:
                            OnSenseNETMessageReceived(_lastSentSNMessage, nackErrorCodeReceived);
                            DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "ProcessPCIMessage", "NACK Code:" + nackErrorCodeReceived.ToString());
                            break;
                    }
                    // Reached for every NACK code, including after a teardown, so the next request
                    // starts from Idle.
                    _pciState = PCIState.Idle;
                    break;
                default:
                    break;
            }
        }

        #endregion //Communication Protocol Methods

        #region Work Methods

        /// <summary>
        /// Telrovex writes raw and raises Sent at once. Multisense wraps the message and raises
        /// Sent only on its ACK. Any write error tears the connection down.
        /// </summary>
        public void SendSenseNETMessage(byte[] message)
        {
            try
            {
                // In raw mode the Sent event is raised right after the write, with no
                // acknowledgement step.
                if (_deviceConnectionType == DeviceConnection.Telrovex)
                {
                    DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "SendSenseNETMessage", "SN: Message PHYSICALLY sent.");
                    _connection.WriteData(message);
                    OnSenseNETMessageSent(message);
                }
                else
                {
                    // -v- Pending Messages
                    if (_pciState != PCIState.WaitingForHearbeatACK)
                    {
                        EncapsulateSenseNETToPCIAndSend(message);
                    }
                    else
                    {
                        _pendingMessages.Enqueue(message);
                    }
                    // -^- Pending Messages
                }
            }
            catch (Exception ex)
            {
                // Also reached when a send is made after a teardown, because _connection is then
                // null.
                ManageUnexpectedDisconnection(ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Wraps one SenseNET payload in a PCI send command, writes it and starts the sendTimeout
        /// wait for its ACK or NACK.
        /// </summary>
        private void EncapsulateSenseNETToPCIAndSend(byte[] senseNETMessage)
        {
            byte[] encapsulatedMessage = PCIProtocol.CreateSendCommandMsg(senseNETMessage);

            _connection.WriteData(encapsulatedMessage);
            OnPCIMessageSent(encapsulatedMessage);

            // Stored only after the write succeeds, so a failed write does not change which
            // payload the ACK or NACK reports.
            _lastSentSNMessage = senseNETMessage;

            _pciState = PCIState.WaitingForCommandACK;
            DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "EncapsulateSenseNETToPCIAndSend", "PCI: Message PHYSICALLY sent. PCI State:" + _pciState.ToString());

            // Heartbeats pause while the command ACK is awaited. The next received PCI frame, or
            // the timeout, starts the timer again.
            _heartbeatTimer.Stop();

            // -v- Timeout to receive ACK
            _timeoutTimer.Start(sendTimeout);
            // -^- Timeout to receive ACK
        }

        /// <summary>
        /// Writes a PCI listen request. Its ACK raises ListenSessionChanged(true), and no ACK
        /// within connectionTimeout only ends the wait.
        /// </summary>
        public void Listen()
        {
            try
            {
                byte[] listenMsg = PCIProtocol.CreateListenMsg();
                _connection.WriteData(listenMsg);
                OnPCIMessageSent(listenMsg);
                _pciState = PCIState.WaitingForListenACK;

                DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "Listen", "PCI: Listen PHYSICALLY sent. PCI State: " + _pciState.ToString());

                _heartbeatTimer.Stop();

                // -v- Timeout to receive ACK
                _timeoutTimer.Start(connectionTimeout);
                // -^- Timeout to receive ACK
            }
            catch (Exception ex)
            {
                ManageUnexpectedDisconnection(ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Mirror of Listen. Its ACK raises ListenSessionChanged(false).
        /// </summary>
        public void StopListen()
        {
            try
            {
                byte[] stopListenMsg = PCIProtocol.CreateStopListenMsg();
                _connection.WriteData(stopListenMsg);
                OnPCIMessageSent(stopListenMsg);
                _pciState = PCIState.WaitingForStopListenACK;

                DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "StopListen", "PCI: Stop Listen PHYSICALLY sent. PCI State: " + _pciState.ToString());

                _heartbeatTimer.Stop();

                // -v- Timeout to receive ACK
                _timeoutTimer.Start(connectionTimeout);
                // -^- Timeout to receive ACK
            }
            catch (Exception ex)
            {
                ManageUnexpectedDisconnection(ex.Message, ex.StackTrace);
            }
        }

        #endregion //Work Methods

        #region Events

        /// <summary>
        /// Each raiser calls its handlers first and logs afterwards, and logs only when at least
        /// one handler is subscribed.
        /// </summary>
        private void OnSenseNETMessageReceived(byte[] message)
        {
            if (SenseNETMessageReceived != null)
            {
                SenseNETMessageReceived(this, new MessageExchangedEventArgs(message));

                String strMessage = DebugTrace.ConvertMessageBytesToString(message);

                DebugTrace.WriteLine(DebugTrace.TraceType.Event, this.ToString(), "OnSenseNETMessageReceived", "Message: " + strMessage);
            }
        }

        /// <summary>
        /// Used for NACK reports. The bytes are the last payload sent, not data received, with the
        /// NACK code attached.
        /// </summary>
        private void OnSenseNETMessageReceived(byte[] messageSent, NACKErrorCode nack)
        {
            if (SenseNETMessageReceived != null)
            {
                SenseNETMessageReceived(this, new MessageExchangedEventArgs(messageSent, nack));

                String strMessage = DebugTrace.ConvertMessageBytesToString(messageSent);

                DebugTrace.WriteLine(DebugTrace.TraceType.Event, this.ToString(), "OnSenseNETMessageReceived", "Message: " + strMessage + " Nack type: " + nack.ToString());
            }
        }

        private void OnSenseNETMessageSent(byte[] message)
        {
            if (SenseNETMessageSent != null)
            {
                SenseNETMessageSent(this, new MessageExchangedEventArgs(message));

                String strMessage = DebugTrace.ConvertMessageBytesToString(message);

                DebugTrace.WriteLine(DebugTrace.TraceType.Event, this.ToString(), "OnSenseNETMessageSent", "Message: " + strMessage);
            }
        }

        private void OnPCIMessageReceived(byte[] message)
        {
            if (PCIMessageReceived != null)
            {
                PCIMessageReceived(this, new MessageExchangedEventArgs(message));

                String strMessage = DebugTrace.ConvertMessageBytesToString(message);

                DebugTrace.WriteLine(DebugTrace.TraceType.Event, this.ToString(), "OnPCIMessageReceived", "Message: " + strMessage);
            }
        }

        private void OnPCIMessageSent(byte[] message)
        {
            if (PCIMessageSent != null)
            {
                PCIMessageSent(this, new MessageExchangedEventArgs(message));

                String strMessage = DebugTrace.ConvertMessageBytesToString(message);

                DebugTrace.WriteLine(DebugTrace.TraceType.Event, this.ToString(), "OnPCIMessageSent", "Message: " + strMessage);
            }
        }

        /// <summary>
        /// The error argument may be null. Handlers tell success from failure by it.
        /// </summary>
        private void OnConnectedChanged(Exception error)
        {
            if (ConnectedChanged != null)
            {
                ConnectedChanged(this, new ConnectionEventArgs(error));

                if (error != null)
                    DebugTrace.WriteLine(DebugTrace.TraceType.Event, this.ToString(), "OnConnectedChanged", "Error: " + error.Message);
                else
                    DebugTrace.WriteLine(DebugTrace.TraceType.Event, this.ToString(), "OnConnectedChanged", "Error: null");
            }
        }

        /// <summary>
        /// The bytes are passed as nullable values. This overload carries no error.
        /// </summary>
        private void OnConnectedChanged(byte displayAddress, byte displayType, byte pciVersion)
        {
            if (ConnectedChanged != null)
            {
                ConnectedChanged(this, new ConnectionEventArgs((byte?)displayAddress, (byte?)displayType, (byte?)pciVersion));

                DebugTrace.WriteLine(DebugTrace.TraceType.Event, this.ToString(), "OnConnectedChanged", "Display Address: "+displayAddress+" DisplayType: " + displayType+" PCI Version: "+pciVersion);
            }
        }

        /// <summary>
        /// startListen true means the listen ACK arrived, and false means the stop-listen ACK
        /// arrived.
        /// </summary>
        private void OnListenSessionChanged(bool startListen)
        {
            if (ListenSessionChanged != null)
            {
                ListenSessionChanged(this, new ListenSessionEventArgs(startListen));

                string strStartListen = "";
                if (startListen) { strStartListen = "Start Listen."; }
                else { strStartListen = "Stop Listen."; }

                DebugTrace.WriteLine(DebugTrace.TraceType.Event, this.ToString(), "OnListenSessionChanged", strStartListen);
            }
        }
        
        #endregion //Events
    }
}   
