/*
 * Runs a state machine that carries out one asynchronous device operation at a time over a
 * communication manager, and publishes its state and progress for binding. Each public
 * Start/Connect method checks CurrentState, creates the matching operation object, hooks its
 * OperationFinished and often its PropertyChanged event, and calls Start. Messages, sends,
 * connection changes, listen-session changes and timeout ticks from the shared manager and timer
 * are routed to whichever operation is current. When a request arrives during a live reading
 * state, it is held in a one-slot queue and started by a periodic timer once the state returns to
 * Idle. When an operation finishes, it is unhooked and cleared, and the Core either chains into a
 * reconnect or initial sequence or settles its state and raises OperationFinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Threading;
using PCInterfaceProtocol;
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Exceptions;
using RemoteModel.Helpers;
using RemoteModel.Model;
using SenseNET;
using DeviceSettings = RemoteModel.Model.DeviceSettings;
using DeviceInfoMultisense = RemoteModel.Model.DeviceInfoMultisense;

namespace RemoteModel.Core
{
    /// <summary>
    /// Holds the single running operation and exposes proxies of its progress. A proxy returns a
    /// neutral default when no operation exists. Every request method follows the same gate: it
    /// starts at once from Idle, is queued from ReadingHistogram, ReadingShortPoll or
    /// ReadingChartLive, and throws InvalidOperationException in any other state, with a few
    /// methods accepting extra states.
    /// </summary>
    public class Core : BindableBase, ICore
    {   
        #region Attributes

        /// <summary>
        /// The running operation; null between operations. Every communication event is forwarded
        /// to it, and it is cleared in the finish handler before any follow-up operation is
        /// created.
        /// </summary>
        BaseOperation              _currentOperation;
        /// <summary>
        /// One timer shared by Core and every operation it creates. Core stops it when a
        /// response-type message arrives and forwards its ticks to the current operation as a
        /// timeout.
        /// </summary>
        ITimer                     _timeoutTimer;
        /// <summary>
        /// Backing field written by the UserRequest setter; the getter reads the operation's value,
        /// not this one.
        /// </summary>
        AsyncUserRequest           _userRequests = AsyncUserRequest.None;
        /// <summary>
        /// Shared communication manager; its four events are subscribed once in the constructor and
        /// its heartbeat flag is restored after every finished operation.
        /// </summary>
        IComManager                _comManager;
        /// <summary>
        /// Device store passed to most operations; a full-range bus scan clears it and unsolicited
        /// short responses update devices found in it.
        /// </summary>
        IDeviceRepository          _repository;
        /// <summary>
        /// Backing field for CurrentState, which selects what every request method may do.
        /// </summary>
        MainState                  _currentState;
        /// <summary>
        /// Holds at most one deferred operation: every enqueue is guarded by Count != 1, and the
        /// pending timer dequeues only when Count == 1.
        /// </summary>
        Queue<BaseOperation>       _pendingOperation     = new Queue<BaseOperation>(1);
        /// <summary>
        /// Set only by the USB and Ethernet connect methods, and read with .Value when an initial
        /// Multisense sequence is started after a connection.
        /// </summary>
        int?                       _connectionPassword;
        /// <summary>
        /// Device the current command targets. It is also the display built from connection data,
        /// which is handed to the initial Multisense sequence.
        /// </summary>
        Device                     _commandDevice;
        /// <summary>
        /// Periodic timer that starts the queued operation once Core is back in Idle.
        /// </summary>
        ITimer                     _pendingOperationTimer;
        /// <summary>
        /// Backing field for OperationInProgress; the constructor sets it to false and nothing else
        /// in this class writes it.
        /// </summary>
        bool                       _operationInProgress;
        #endregion
        #region Properties

        /// <summary>
        /// Bindable flag that raises a change notification through SetProperty when assigned.
        /// </summary>
        public bool OperationInProgress
        {
            get { return _operationInProgress; }
            set { SetProperty(ref _operationInProgress, value); }
        }
        
        /// <summary>
        /// Gets the state of the Core, which is the current state of its state machine.
        /// </summary>
        public MainState CurrentState
        {
            get { return _currentState; }
            set { SetProperty(ref _currentState, value); }
        }

        /// <summary>
        /// Sub-state reported by the running operation, or Idle when none exists; its change
        /// notification is relayed from the operation's SubOperation property.
        /// </summary>
        public MainState CurrentSubstate
        {
            get { 
                if (_currentOperation != null)
                    return _currentOperation.SubOperation;
                else
                    return MainState.Idle;
            }

        }

        /// <summary>
        ///  Gets or sets the request made to the operation by the user.
        /// </summary>
        /// <remarks>In order to request cancellation, or a pause or resumption of a pause, before finishing the asynchronous operation.</remarks>
        public AsyncUserRequest UserRequest
        {
            get
            {
                if (_currentOperation != null)
                    return _currentOperation.UserRequest;
                else
                    return AsyncUserRequest.None;
            }
            // Pushes the request (cancel, pause or resume) into the running operation, then
            // records it locally and notifies. With no operation, only the local field changes and
            // the getter still returns None.
            set
            {
                if (_currentOperation != null)
                    _currentOperation.UserRequest = value;

                SetProperty(ref _userRequests, value);
            }
        }

        /// <summary>
        /// Gets the connection information.
        /// </summary>
        public ConnectionInfo ConnectionInfo
        {
            // Filled in by the connect methods before the connecting operation starts, so it
            // describes the most recent connection attempt.
            get;
            private set;
        }

        /// <summary>
        /// Proxies the running operation's reception progress; 0 when idle. Changes arrive through
        /// _currentOperation_PropertyChanged.
        /// </summary>
        public double ReceptionProgress
        {
            get
            {
                if (_currentOperation != null)
                    return _currentOperation.ReceptionProgress;
                else
                    return 0;
            }
        }

        public byte CurrentAddressInProgress
        {
            get
            {
                if (_currentOperation != null)
                    return _currentOperation.CurrentAddressInProgress;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Returns the running operation's file progress, or a fresh zero-valued FileProgressInfo
        /// with a default FileID when no operation is active.
        /// </summary>
        public FileProgressInfo FileProgress
        {
            get 
            {
                if (_currentOperation != null) 
                {
                    _currentOperation.FileProgress.CurrentFileID.ToString();
                    return _currentOperation.FileProgress;
                }
                else
                    return new FileProgressInfo(0, 0, default(FileID));
            }
        }

        /// <summary>
        /// True only while an operation reports a dynamic file download; false when no operation
        /// exists.
        /// </summary>
        public bool DynamicFileDownload 
        { 
            get 
            {
                if (_currentOperation != null)
                    return _currentOperation.DynamicFileDownload;
                else
                    return false;
            } 
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised once per settled operation from _currentOperation_OperationFinished, and when a
        /// communication error drops the link.
        /// </summary>
        public event EventHandler<OperationFinishedEventArgs> OperationFinished;  

        /// <summary>
        /// To be invoked when an operation ends.
        /// </summary>
        /// <param name="operation">Finished operation.</param>
        /// <param name="error">Error code.</param>
        void OnOperationFinished(MainState operation, Exception error = null)
        {
            // Builds the event arguments without a device list. The null check means nothing is
            // raised when there are no subscribers.
            OperationFinishedEventArgs e = new OperationFinishedEventArgs(operation, error);
            if (OperationFinished != null)
                OperationFinished(this, e);
        }

        /// <summary>
        /// To be invoked when an operation ends.
        /// </summary>
        /// <param name="operation">Finished operation.</param>
        /// <param name="idError">List of the devices not selected.</param>
        /// <param name="error">Error code.</param>
        protected virtual void OnOperationFinished(MainState operation, List<int> idError, Exception error = null)
        {
            // Same as the overload above, but also carries the list of device ids that failed,
            // taken from the finishing operation's ErrorId.
            OperationFinishedEventArgs e = new OperationFinishedEventArgs(operation, idError, error);
            if (OperationFinished != null)
                OperationFinished(this, e);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Core" /> class.
        /// </summary>
        public Core(IComManager comManager, ITimer timeoutTimer, IDeviceRepository repository)
        {
            // Both collaborators must be non-null, because events are subscribed on them
            // immediately below.
            _comManager = comManager;
            _repository = repository;

            // Subscribing here routes every bus event through Core to whichever operation is
            // current at the time.
            _comManager.SenseNETMessageReceived += HandleMessageReceived;
            _comManager.ConnectedChanged += HandleConnectionChanged;
            _comManager.SenseNETMessageSent += HandleMessageSent;
            _comManager.ListenSessionChanged += HandleListenSessionChanged;

            // The timer's Tick is wired to Core, not to operations, so a timeout is delivered only
            // to the current operation.
            _timeoutTimer = timeoutTimer;
            _timeoutTimer.Tick += HandleTimeoutTimerTick;

            // The Core starts Disconnected, so only the connect methods are accepted until a
            // connection finishes without error.
            CurrentState = MainState.Disconnected;

            _commandDevice = null;
            ConnectionInfo = new ConnectionInfo();
            // The pending-operation timer starts here and keeps ticking for the Core's lifetime,
            // checking the queue whether or not anything is pending.
            InitializeTimerPendingOperation();  
            _operationInProgress = false;
        }

        #endregion      
        #region Methods
        #region Public methods

        #region Device Commands


        #region Device communications
        /// <summary>
        /// Starts the asynchronous operation of connection through USB port.
        /// </summary>
        /// <param name="comPort">PC's COM port where the USB connection cable is plugged in.</param>
        /// <param name="password">Password for commands.</param>
        /// <exception cref="System.InvalidOperationException" />
        public void ConnectUSB(string comPort, int password)
        {
            // Accepted only while Disconnected. It stores the password for a later initial
            // sequence and marks the link as a Multisense connection.
            TraceEvent("ConnectUSB");

            if (CurrentState == MainState.Disconnected)
            {
                CurrentState = MainState.Connecting;
                _connectionPassword = password;
                ConnectionInfo.Type = ConnectionType.USB;
                ConnectionInfo.DeviceConnection = DeviceConnection.Multisense;
                ConnectionInfo.COMPortName = comPort;

                // The operation is hooked before Start, so a finish raised during Start is still
                // handled.
                _currentOperation = new ConnectingOperation(comPort, ConnectionInfo.Type, _timeoutTimer, _comManager);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.Start();
            }
            else
                throw new InvalidOperationException("SM_ERR_CONNECTION");
        }

        /// <summary>
        /// Starts the asynchronous operation of connection through Serial RS 232 port.
        /// </summary>
        /// <param name="comPort">PC's COM port where the serial connection cable is plugged in.</param>
        /// <exception cref="System.InvalidOperationException" />
        public void ConnectSerial(string comPort)
        {
            // Serial connections are marked Telrovex and store no password, so _connectionPassword
            // keeps whatever earlier value it had.
            TraceEvent("ConnectSerial");

            if (CurrentState == MainState.Disconnected)
            {
                CurrentState = MainState.Connecting;
                ConnectionInfo.Type = ConnectionType.Serial;
                ConnectionInfo.DeviceConnection = DeviceConnection.Telrovex;
                ConnectionInfo.COMPortName = comPort;
                _currentOperation = new ConnectingOperation(comPort, ConnectionInfo.Type, _timeoutTimer, _comManager);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.Start();
            }
            else
                throw new InvalidOperationException("SM_ERR_CONNECTION");
        }

        /// <summary>
        /// Starts the asynchronous operation of connection through Ethernet port.
        /// </summary>
        /// <param name="ip">PC's IP address where the Ethernet is connected.</param>
        /// <param name="tcpPort">IP Port based on TCP protocol closed in the node's firewall.</param>
        /// <param name="password">Password for commands.</param>
        /// <exception cref="System.InvalidOperationException" />
        public void ConnectEthernet(IPAddress ip, int tcpPort, int password)
        {
            // Like ConnectUSB, Ethernet is a Multisense connection with a password; the IP and TCP
            // port are recorded in ConnectionInfo for display and reuse.
            TraceEvent("ConnectEthernet");

            if (CurrentState == MainState.Disconnected)
            {
                CurrentState = MainState.Connecting;
                _connectionPassword = password;
                ConnectionInfo.Type = ConnectionType.Ethernet;
                ConnectionInfo.DeviceConnection = DeviceConnection.Multisense;
                ConnectionInfo.IPAddress = ip;
                ConnectionInfo.TCPPort = tcpPort;
                // Uses the IP overload of ConnectingOperation instead of the COM-port one.
                _currentOperation = new ConnectingOperation(ip, tcpPort, ConnectionInfo.Type, _timeoutTimer, _comManager);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.Start();
            }
            else
                throw new InvalidOperationException("SM_ERR_CONNECTION");
        }

        /// <summary>
        /// Starts the asynchronous operation of connection through Ethernet TCP/UDP Serial Converter.
        /// </summary>
        /// <param name="ip">PC's IP address where the Ethernet is connected.</param>
        /// <param name="tcpPort">The IP Port based on TCP protocol closed in the node's firewall.</param>
        /// <exception cref="System.InvalidOperationException" />
        public void ConnectEthernetConverter(IPAddress ip, int tcpPort)
        {
            // Converter links are Telrovex connections and store no password. The trace text is
            // the same as ConnectEthernet's.
            TraceEvent("ConnectEthernet");

            if (CurrentState == MainState.Disconnected)
            {
                CurrentState = MainState.Connecting;
                ConnectionInfo.Type = ConnectionType.EthernetConverter;
                ConnectionInfo.DeviceConnection = DeviceConnection.Telrovex;
                ConnectionInfo.IPAddress = ip;
                ConnectionInfo.TCPPort = tcpPort;
                _currentOperation = new ConnectingOperation(ip, tcpPort, ConnectionInfo.Type, _timeoutTimer, _comManager);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.Start();
            }
            else
                throw new InvalidOperationException("SM_ERR_CONNECTION");
        }


        /// <summary>
        /// Starts the asynchronous operation of connection through bluetooth.
        /// </summary>
        /// <param name="deviceName">The bluetooth device's name</param>
        public void ConnectBluetooth(string deviceName)
        {
            // The Bluetooth device name is stored in COMPortName and passed to ConnectingOperation
            // like a port name.
            TraceEvent("ConnectBluetooth");
            if (CurrentState == MainState.Disconnected)
            {
                CurrentState = MainState.Connecting;
                ConnectionInfo.Type = ConnectionType.Bluetooth;
                ConnectionInfo.DeviceConnection = DeviceConnection.Telrovex;
                ConnectionInfo.COMPortName = deviceName;

                _currentOperation = new ConnectingOperation(deviceName, ConnectionInfo.Type, _timeoutTimer, _comManager);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.Start();
            }
            else
                throw new InvalidOperationException("SM_ERR_CONNECTION");
        }

        /// <summary>
        /// Starts the asynchronous operation of disconnection.
        /// </summary>
        public void Disconnect()
        {
            // Accepted in any state except Disconnected, including during another operation. The
            // running operation is replaced without being unhooked or cancelled first.
            TraceEvent("Disconnect");
            if (CurrentState != MainState.Disconnected)
            {
                CurrentState = MainState.Disconnecting;
                // The state becomes Disconnected only when this operation finishes without error;
                // on error the finish handler puts Core back in Idle.
                _currentOperation = new DisconnectingOperation(_timeoutTimer, _comManager);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.Start();
            }
            else
                throw new InvalidOperationException("SM_ERR_DISCONNECTION");
        }
        #endregion

        #region Reset
        /// <summary>
        /// Starts the asynchronous operation of a RESET command for all devices.
        /// </summary>
        public void StartGlobalReset()
        {
            // Address 0 is passed to ResetOperation for the global reset, whereas StartReset
            // passes the chosen device's address.
            TraceEvent("StartGlobalReset");

            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.Resetting;
                _commandDevice = null;
                _currentOperation = new ResetOperation(_comManager, _timeoutTimer, 0);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                // When a request is already queued, a second one is dropped silently instead of
                // replacing it.
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new ResetOperation(_comManager, _timeoutTimer, 0));
                }
            }
            else
                throw new InvalidOperationException("SM_ERR_RESET");
        }

        /// <summary>
        /// Starts the asynchronous operation of a RESET command for one device.
        /// </summary>
        /// <param name="device">The device.</param>
        public void StartReset(Device device)
        {
            // Resets one device by its address. _commandDevice is cleared, so a reset is never
            // tied to a device object.
            TraceEvent("StartReset");

            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.Resetting;
                _commandDevice = null;
                // A null device throws here, before any operation is created but after
                // CurrentState has been set to Resetting.
                _currentOperation = new ResetOperation(_comManager, _timeoutTimer, device.Address);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new ResetOperation(_comManager, _timeoutTimer, device.Address));
                }
            }
            else
                throw new InvalidOperationException("SM_ERR_RESET");
        }
        #endregion

        #region Isolate/Deisolate

        /// <summary>
        /// Isolates one device by address, passing true to IsolateOperation; StartDeisolate is the
        /// same call with false.
        /// </summary>
        public void StartIsolate(Device device)
        {
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.Isolating;
                _commandDevice = device;
                // The address is read from _commandDevice, which was just set to device.
                _currentOperation = new IsolateOperation(_comManager, _timeoutTimer, _commandDevice.Address, true);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new IsolateOperation(_comManager, _timeoutTimer, device.Address, true));
                }
            }
            else
                throw new InvalidOperationException("SM_ERR_ISOLATE");
        }

        /// <summary>
        /// Passes false to IsolateOperation for the same device address. The state set and the
        /// queueing rules are the same as for StartIsolate.
        /// </summary>
        public void StartDeisolate(Device device)
        {
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.Isolating;
                _commandDevice = device;
                _currentOperation = new IsolateOperation(_comManager, _timeoutTimer, _commandDevice.Address, false);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new IsolateOperation(_comManager, _timeoutTimer, device.Address, false));
                }
            }
            else
                throw new InvalidOperationException("SM_ERR_DEISOLATE");
        }
        #endregion

        #region Event Log
        /// <summary>
        /// Chooses the Multisense or Telrovex event-log reader from the device's runtime type.
        /// PropertyChanged is hooked so progress and sub-state changes surface through Core.
        /// </summary>
        public void StartReadEventLog(Device device)
        {
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.ReadingEventLog;
                _commandDevice = device;

                // Multisense detectors and displays use the Multisense reader; every other device
                // uses the Telrovex one.
                if (device is MultisenseDetector || device is MultisenseDisplay)
                    _currentOperation = new ReadMultisenseEventLogOperation(_repository, _comManager, _timeoutTimer, device);
                else
                    _currentOperation = new ReadTelrovexEventLogOperation(_repository, _comManager, _timeoutTimer, device);

                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.PropertyChanged += _currentOperation_PropertyChanged;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    // The queued operation is chosen with the same type test as the immediate
                    // path.
                    if (device is MultisenseDetector || device is MultisenseDisplay)
                        _pendingOperation.Enqueue(new ReadMultisenseEventLogOperation(_repository, _comManager, _timeoutTimer, device));
                    else
                        _pendingOperation.Enqueue(new ReadTelrovexEventLogOperation(_repository, _comManager, _timeoutTimer, device));
                }
            }
            else
                throw new InvalidOperationException("SM_ERR_ELOG");
        }

        /// <summary>
        /// Date-range read. It always builds the Multisense reader, whatever the device type.
        /// </summary>
        public void StartReadEventLog(Device device, DateTime startDate, DateTime endDate)
        {
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.ReadingEventLog;
                _commandDevice = device;

                _currentOperation = new ReadMultisenseEventLogOperation(_repository, _comManager, _timeoutTimer, device, startDate, endDate);

                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.PropertyChanged += _currentOperation_PropertyChanged;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new ReadMultisenseEventLogOperation(_repository, _comManager, _timeoutTimer, device, startDate, endDate));
                }
            }
            else
                throw new InvalidOperationException("SM_ERR_ELOG");
        }

        /// <summary>
        /// Reads a number of the most recent events, again always with the Multisense reader.
        /// </summary>
        public void StartReadEventLog(Device device, int numberEvents)
        {
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.ReadingEventLog;
                _commandDevice = device;

                _currentOperation = new ReadMultisenseEventLogOperation(_repository, _comManager, _timeoutTimer, device, numberEvents);

                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.PropertyChanged += _currentOperation_PropertyChanged;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new ReadMultisenseEventLogOperation(_repository, _comManager, _timeoutTimer, device, numberEvents));
                }
            }
            else
                throw new InvalidOperationException("SM_ERR_ELOG");
        }

        /// <summary>
        /// Only cancels while an event-log read is running; the device argument is not used.
        /// </summary>
        public void CancelEventLogTransmision(Device device)
        {
            if (CurrentState == MainState.ReadingEventLog)
            {
                 _currentOperation.Cancel();
            }
            else
                throw new InvalidOperationException("SM_ERR_CANCELELOG");
        }

        /// <summary>
        /// Erases a device's event log. Progress is relayed through PropertyChanged like the read
        /// operations.
        /// </summary>
        public void StartEraseEventLog(Device device)
        {
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.ErasingEventLog;
                _commandDevice = device;

                _currentOperation = new EraseEventLogOperation(_repository, _comManager, _timeoutTimer, device);
                
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.PropertyChanged += _currentOperation_PropertyChanged;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new EraseEventLogOperation(_repository, _comManager, _timeoutTimer, device));
                }
            }
            else
                throw new InvalidOperationException("SM_CLEAR_ELOG");
        }

        #endregion

        #region Scan

        /// <summary>
        /// The defaults scan addresses 0x00 to 0x7F with 2 retries. A caller can narrow the range,
        /// for example 0x10 to 0x20, to rescan part of the bus.
        /// </summary>
        public void StartScanBus(byte startAddress = 0x00, byte endAddress = 0x7F, int retries = 2, int scanTimeout = Timeouts.Scanning)
        {
            if (CurrentState == MainState.Idle)
            {
                // The repository is emptied only for the exact full range 0x00 to 0x7F. Any
                // narrower scan keeps already known devices, so results can be merged.
                if (startAddress == 0x00 && endAddress == 0x7F)
                    _repository.ClearCollection();

                CurrentState = MainState.BusScanning;

                _commandDevice = null;

                _currentOperation = new ScanBusOperation(_repository, _comManager, _timeoutTimer, startAddress, endAddress, retries, scanTimeout);
                
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.PropertyChanged += _currentOperation_PropertyChanged;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    // A queued scan keeps the requested address range, but always uses 2 retries
                    // and Timeouts.Scanning, not the caller's values.
                    _pendingOperation.Enqueue(new ScanBusOperation(_repository, _comManager, _timeoutTimer, startAddress, endAddress, 2, Timeouts.Scanning));
                }
            }
            else
                throw new InvalidOperationException("SM_ERR_SCAN");
        }

        /// <summary>
        /// Pause, resume and cancel are forwarded to the running scan only while the state is
        /// BusScanning.
        /// </summary>
        public void PauseScanBus()
        {
            if (CurrentState == MainState.BusScanning)
            {
                _currentOperation.Pause();
            }
            else
                throw new InvalidOperationException("SM_SCANPAUSE");
        }

        /// <summary>
        /// Resume uses the same error key as a failed StartScanBus.
        /// </summary>
        public void ResumeScanBus()
        {
            if (CurrentState == MainState.BusScanning)
            {
                _currentOperation.Resume();
            }
            else
                throw new InvalidOperationException("SM_ERR_SCAN");
        }

        /// <summary>
        /// Cancellation is asynchronous; the state leaves BusScanning only when the scan's finish
        /// handler runs.
        /// </summary>
        public void CancelScanBus()
        {
            if (CurrentState == MainState.BusScanning)
            {
                _currentOperation.Cancel();
            }
            else
                throw new InvalidOperationException("SM_ERR_SCANSTOP");
        }
        #endregion

        #region Live Menu
        /// <summary>
        /// Starts the asynchronous operation of the reading of alarm status and histogram of a detector.
        /// </summary>
        /// <param name="device">The detector to read its alarm status and histogram.</param>
        public void StartReadHistogram(Device device)
        {
            // Starting from Idle enters ReadingHistogram, one of the live states. While Core is in
            // that state, the other request methods queue their work instead of starting it.
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.ReadingHistogram;
                _commandDevice = device;
                _currentOperation = new ReadHistogramOperation(_repository, _comManager, _timeoutTimer, device);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                // A repeated histogram request during live reading is queued, so the next poll
                // runs once the current one returns to Idle.
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new ReadHistogramOperation(_repository, _comManager, _timeoutTimer, device));
                }
            }
            else
                throw new InvalidOperationException("ERR_HISTOGRAMOPERATION");
        }

        /// <summary>
        /// Starts the asynchronous operation of the reading of alarm status of a detector.
        /// </summary>
        /// <param name="detector">The Multisense detector to read its alarm status.</param>
        public void StartReadStatus(MultisenseDetector detector)
        {
            // Status reading uses ReadingStatus. In that state the message router hands every
            // incoming message to the operation, not only response-type ones.
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.ReadingStatus;
                _commandDevice = detector;
                _currentOperation = new ReadStatusOperation(_repository, _comManager, _timeoutTimer, detector);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new ReadStatusOperation(_repository, _comManager, _timeoutTimer, detector));
                }
            }
            else
                throw new InvalidOperationException("ERR_STATUSOPERATION");
        }

        /// <summary>
        /// Starts the asynchronous operation of the reading of extended status of a device.
        /// </summary>
        /// <param name="device">The device to read its extended status.</param>
        public void StartReadExtendedStatus(Device device)
        {
            // Shares the ReadingStatus state with StartReadStatus but accepts any Device, not only
            // Multisense detectors.
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.ReadingStatus;
                _commandDevice = device;
                _currentOperation = new ReadExtendedStatusOperation(_repository, _comManager, _timeoutTimer, device);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new ReadExtendedStatusOperation(_repository, _comManager, _timeoutTimer, device));
                }
            }
            else
                throw new InvalidOperationException("ERR_STATUSOPERATION");
        }

        /// <summary>
        /// Starts the asynchronous operation of the reading of network status of a display.
        /// </summary>
        /// <param name="display">The Multisense display to read its network status.</param>
        public void StartReadNetworkStatus(MultisenseDisplay display)
        {
            // Reads a Multisense display's network status under the ReadingNetworkStatus state.
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.ReadingNetworkStatus;
                _commandDevice = display;
                _currentOperation = new ReadNetworkStatusOperation(_repository, _comManager, _timeoutTimer, display);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new ReadNetworkStatusOperation(_repository, _comManager, _timeoutTimer, display));
                }
            }
            else
                throw new InvalidOperationException("ERR_NETWORKSTATUSOPERATION");
        }
        #endregion

        #region Settings
        /// <summary>
        /// Starts the asynchronous operation of the reading of a device's configuration parameters.
        /// </summary>
        public void StartReadDeviceSettings(Device device)
        {
            // Picks the Multisense or Telrovex settings reader by device type. Unlike most
            // requests, it is also queued while a reset is running, so settings can be read right
            // after StartReset.
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.ReadingSettings;
                _commandDevice = device;

                if (device is MultisenseDetector || device is MultisenseDisplay)
                    _currentOperation = new ReadMultisenseSettingsOperation(_repository, _comManager, _timeoutTimer, device);
                else
                    _currentOperation = new ReadTelrovexSettingsOperation(_repository, _comManager, _timeoutTimer, device);

                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive ||
                     CurrentState == MainState.Resetting)
            {
                if (_pendingOperation.Count != 1)
                {
                    if (device is MultisenseDetector || device is MultisenseDisplay)
                        _pendingOperation.Enqueue(new ReadMultisenseSettingsOperation(_repository, _comManager, _timeoutTimer, device));
                    else
                        _pendingOperation.Enqueue(new ReadTelrovexSettingsOperation(_repository, _comManager, _timeoutTimer, device));
                }
            }
            else
                throw new InvalidOperationException("SM_ERR_READINGSETTINGS");
        }

        public void StartWriteDeviceSettings(Device device, DeviceSettings newSettings, DeviceSettings oldSettings, bool? saveAll)
        {
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.WritingSettings;
                _commandDevice = device;

                // The Multisense writer ignores saveAll. The Telrovex path casts it to bool, so it
                // must be non-null there or the cast throws.
                if (device is MultisenseDetector || device is MultisenseDisplay)
                    _currentOperation = new WriteMultisenseSettingsOperation(_repository, _comManager, _timeoutTimer, device,
                                                                             newSettings, oldSettings);
                else 
                    _currentOperation = new WriteTelrovexSettingsOperation(_repository, _comManager, _timeoutTimer, device, 
                                                                            newSettings, oldSettings, (bool)saveAll);

                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.Start();

            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    if (device is MultisenseDetector || device is MultisenseDisplay)
                        _pendingOperation.Enqueue(new WriteMultisenseSettingsOperation(_repository, _comManager, _timeoutTimer, device,
                                                                                       newSettings, oldSettings));
                    else
                        _pendingOperation.Enqueue(new WriteTelrovexSettingsOperation(_repository, _comManager, _timeoutTimer, device,
                                                                                         newSettings, oldSettings, (bool)saveAll));
                }
            }
            else
                throw new InvalidOperationException("SM_ERR_WRITINGSETTINGS");
        }

        /// <summary>
        /// Compares settings offline without sending anything; it answers false whenever Core is
        /// Disconnected, whatever the settings hold.
        /// </summary>
        public bool ArePendingSettingsChanges(Device device, DeviceSettings newSettings, DeviceSettings oldSettings)
        {
            if (CurrentState == MainState.Disconnected)
                return false;

            // Telrovex command modules and detectors use the Telrovex conversion; every other
            // device is converted as Multisense.
            if (device is TelrovexCommandModule || device is TelrovexDetector)
            {
                // For Telrovex devices both settings objects go through the Telrovex converter,
                // and the protocol comparison takes a FuncID list.
                List<FuncID> funcIDs = new List<FuncID>();
                SenseNET.DeviceSettings settings = ModelToSenseNETProtocolConverter.ConvertTelrovexSettings(newSettings);
                SenseNET.DeviceSettings oldSenseNETSettings = ModelToSenseNETProtocolConverter.ConvertTelrovexSettings(oldSettings);

                return SenseNETProtocol.AreSettingChanges(settings, oldSenseNETSettings, funcIDs);
            }
            else
            {
                // Every other device is converted as Multisense, and the comparison overload takes
                // an int list instead.
                List<int> funcIDs = new List<int>();
                SenseNET.DeviceSettings settings = ModelToSenseNETProtocolConverter.ConvertMultisenseSettings(newSettings);
                SenseNET.DeviceSettings oldSenseNETSettings = ModelToSenseNETProtocolConverter.ConvertMultisenseSettings(oldSettings);

                return SenseNETProtocol.AreSettingChanges(settings, oldSenseNETSettings, funcIDs);
            }
        }
        #endregion

        #region Pipe Calibration
        /// <summary>
        /// Starts the asynchronous operation of the activation of a command module's pipe calibration start option.
        /// </summary>
        /// <param name="device">Command module.</param>
        public void StartPipeCalibration(Device device)
        {
            // Sends the pipe calibration start to the device's address and enters
            // StartingPipeCalibration until the operation finishes.
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.StartingPipeCalibration;
                _commandDevice = device;
                _currentOperation = new StartPipeCalibrationOperation(_comManager, _timeoutTimer, device.Address);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new StartPipeCalibrationOperation(_comManager, _timeoutTimer, device.Address));
                }
            }
            else
                throw new InvalidOperationException("SM_ERR_PIPECALIBRATION");
        }
        #endregion

        #region Fast Learn
        /// <summary>
        /// Starts the asynchronous operation of the activation of a command module's fast learn option.
        /// </summary>
        /// <param name="device">Command module.</param>
        public void StartFastLearn(Device device)
        {
            // Same pattern as pipe calibration, using StartFastLearnOperation and the
            // StartingFastLearn state.
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.StartingFastLearn;
                _commandDevice = device;
                _currentOperation = new StartFastLearnOperation(_comManager, _timeoutTimer, device.Address);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new StartFastLearnOperation(_comManager, _timeoutTimer, device.Address));
                }
            }
            else
                throw new InvalidOperationException("SM_ERR_FASTLEARN");
        }
        #endregion

        #region Factory Default

        /// <summary>
        /// A null broadcastMode takes the false branch, the same as an explicit false.
        /// </summary>
        public void StartFactoryDefault(Device device, bool? broadcastMode)
        {
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.StartingFactoryDefault;
                _commandDevice = device;

                // Only an explicit true selects broadcast mode.
                if (broadcastMode == true)
                    _currentOperation = new ApplyFactoryDefaultOperation(_comManager, _timeoutTimer, device, true);
                else
                    _currentOperation = new ApplyFactoryDefaultOperation(_comManager, _timeoutTimer, device, false);

                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    if (broadcastMode == true)
                        _pendingOperation.Enqueue(new ApplyFactoryDefaultOperation(_comManager, _timeoutTimer, device, true));
                    else
                        _pendingOperation.Enqueue(new ApplyFactoryDefaultOperation(_comManager, _timeoutTimer, device, false));
                }
            }
            else
                throw new InvalidOperationException("DS_MISC_FACTORYDEFAULT");
        }

        #endregion

        #region Display Network

        /// <summary>
        /// Starts the asynchronous operation of scanning the nework of a Multisense display.
        /// </summary>
        /// <param name="device">Multisense display's network.</param>
        public void StartNetworkScan(Device device)
        {
            // The reader is chosen from _commandDevice, which was assigned from device just above.
            // Network scanning gets every incoming message, not only response-type ones, because
            // of the routing in HandleMessageReceived.
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.NetworkScanning;
                _commandDevice = device;

                // Telrovex command modules get the Telrovex network scan; any other device is
                // scanned as a Multisense network.
                if (_commandDevice is TelrovexCommandModule)
                    _currentOperation = new ScanTelrovexNetworkOperation(_repository, _comManager, _timeoutTimer, device);
                else
                    _currentOperation = new ScanMultisenseNetworkOperation(_repository, _comManager, _timeoutTimer, device);

                _currentOperation.OperationFinished += _currentOperation_OperationFinished;

                _currentOperation.PropertyChanged += _currentOperation_PropertyChanged;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    if (device is TelrovexCommandModule)
                        _pendingOperation.Enqueue(new ScanTelrovexNetworkOperation(_repository, _comManager, _timeoutTimer, device)); 
                    else
                        _pendingOperation.Enqueue(new ScanMultisenseNetworkOperation(_repository, _comManager, _timeoutTimer, device));
                }
            }
            else
                throw new InvalidOperationException("SM_ERR_BUSSCAN");
        }

        #endregion

        #region Programmed Isolate
        /// <summary>
        /// Starts the asynchronous opretation for start/stop programmed isolate.
        /// </summary>
        /// <param name="device">Command module.</param>
        /// <param name="programmedIsolate">True if we start the programmed isolate, false when stopping.</param>
        public void StartStopProgrammedIsolate(Device device, bool programmedIsolate)
        {
            // Passes the start/stop flag straight to the operation, with the device's address.
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.StartingStopingProgrammedIsolate;
                _commandDevice = device;
                _currentOperation = new StartStopProgrammedIsolateOperation(_comManager, _timeoutTimer, device.Address, programmedIsolate);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new StartStopProgrammedIsolateOperation(_comManager, _timeoutTimer, device.Address, programmedIsolate));
                }
            }
            else
                throw new InvalidOperationException("PROGRAMMED_ISOLATE");
        }
        #endregion

        #region Chart Record
        /// <summary>
        /// This overload switches off the communication manager's heartbeat for the chart read. The
        /// finish handler switches it back on after any operation.
        /// </summary>
        public void StartReadChartRecord(Device device)
        {
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.ReadingChartRecord;
                _commandDevice = device;
                // The other chart-record overloads leave the heartbeat flag unchanged.
                _comManager.ShallContinueHeartbeat = false;

                // Multisense detectors and displays read both chart modes; other devices use the
                // Telrovex reader.
                if (device is MultisenseDetector || device is MultisenseDisplay)
                    _currentOperation = new ReadMultisenseChartRecordOperation(_repository, _comManager, _timeoutTimer, device, ChartMode.Both);
                else
                    _currentOperation = new ReadTelrovexChartRecordOperation(_repository, _comManager, _timeoutTimer, device);

                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.PropertyChanged += _currentOperation_PropertyChanged;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    if (device is MultisenseDetector || device is MultisenseDisplay)
                        _pendingOperation.Enqueue(new ReadMultisenseChartRecordOperation(_repository, _comManager, _timeoutTimer, device, ChartMode.Both));
                    else
                        _pendingOperation.Enqueue(new ReadTelrovexChartRecordOperation(_repository, _comManager, _timeoutTimer, device));
                }
            }
            else
                throw new InvalidOperationException("SM_ERR_CHART");
        }

        /// <summary>
        /// Date-range chart read using ChartMode.DateTimePeriod, always through the Multisense
        /// reader.
        /// </summary>
        public void StartReadChartRecord(Device device, DateTime startDate, DateTime endDate)
        {
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.ReadingChartRecord;
                _commandDevice = device;

                _currentOperation = new ReadMultisenseChartRecordOperation(_repository, _comManager, _timeoutTimer, device, startDate, endDate, ChartMode.DateTimePeriod);

                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.PropertyChanged += _currentOperation_PropertyChanged;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new ReadMultisenseChartRecordOperation(_repository, _comManager, _timeoutTimer, device, startDate, endDate, ChartMode.DateTimePeriod));
                }
            }
            else
                throw new InvalidOperationException("SM_ERR_CHART");
        }

        /// <summary>
        /// Reads a fixed number of samples with the Multisense reader, using the overload without a
        /// ChartMode.
        /// </summary>
        public void StartReadChartRecord(Device device, int numberSamples)
        {
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.ReadingChartRecord;
                _commandDevice = device;

                _currentOperation = new ReadMultisenseChartRecordOperation(_repository, _comManager, _timeoutTimer, device, numberSamples);

                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.PropertyChanged += _currentOperation_PropertyChanged;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new ReadMultisenseChartRecordOperation(_repository, _comManager, _timeoutTimer, device, numberSamples));
                }
            }
            else
                throw new InvalidOperationException("SM_ERR_CHART");
        }

        /// <summary>
        /// Graphical chart read over the device's whole record, using ChartMode.GraphicalRange.
        /// </summary>
        public void StartReadGraphicalChartRecord(Device device)
        {
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.ReadingChartRecord;
                _commandDevice = device;

                _currentOperation = new ReadMultisenseChartRecordOperation(_repository, _comManager, _timeoutTimer, device, ChartMode.GraphicalRange);

                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.PropertyChanged += _currentOperation_PropertyChanged;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new ReadMultisenseChartRecordOperation(_repository, _comManager, _timeoutTimer, device, ChartMode.GraphicalRange));
                }
            }
            else
                throw new InvalidOperationException("SM_ERR_CHART");
        }

        /// <summary>
        /// Graphical chart read limited to a date range, also using ChartMode.GraphicalRange.
        /// </summary>
        public void StartReadGraphicalChartRecord(Device device, DateTime startDate, DateTime endDate)
        {
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.ReadingChartRecord;
                _commandDevice = device;

                _currentOperation = new ReadMultisenseChartRecordOperation(_repository, _comManager, _timeoutTimer, device, startDate, endDate, ChartMode.GraphicalRange);

                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.PropertyChanged += _currentOperation_PropertyChanged;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new ReadMultisenseChartRecordOperation(_repository, _comManager, _timeoutTimer, device, startDate, endDate, ChartMode.GraphicalRange));
                }
            }
            else
                throw new InvalidOperationException("SM_ERR_CHART");
        }

        /// <summary>
        /// Only valid while ReadingChartRecord; the device argument is not used.
        /// </summary>
        public void CancelChartRecordTransmision(Device device)
        {
            if (CurrentState == MainState.ReadingChartRecord)
            {
                _currentOperation.Cancel();
            }
            else
                throw new InvalidOperationException("SM_ERR_CANCELCHART");
        }

        /// <summary>
        /// Erases the chart record, with progress relayed like the event-log erase.
        /// </summary>
        public void StartEraseChartRecord(Device device)
        {
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.ErasingChartRecord;
                _commandDevice = device;

                _currentOperation = new EraseChartRecordOperation(_repository, _comManager, _timeoutTimer, device);

                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.PropertyChanged += _currentOperation_PropertyChanged;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new EraseChartRecordOperation(_repository, _comManager, _timeoutTimer, device));
                }
            }
            else
                throw new InvalidOperationException("SM_CLEAR_CHART");
        }
        #endregion

        #region Chart Live
        /// <summary>
        /// Starts the asynchronous operation of the real time reading of sensitivity and concentration values of a detector.
        /// </summary>
        /// <param name="device">The detector to read its real time concentration and sensitivity values in the chart.</param>
        /// <param name="isFirstSample">If true, is the first time when the user access to Chart Live Menu.</param>
        public void StartReadChartRecordLive(Device device, bool isFirstSample = false)
        {
            // isFirstSample is passed to the operation unchanged. From a live state the next
            // sample is queued instead of started, which keeps one live poll running at a time.
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.ReadingChartLive;
                _commandDevice = device;

                // Live chart reading is built only for Multisense and Telrovex detectors.
                if (_commandDevice is MultisenseDetector)
                    _currentOperation = new ReadMultisenseChartLiveOperation(_repository, _comManager, _timeoutTimer, device, isFirstSample);
                else if (_commandDevice is TelrovexDetector)
                    _currentOperation = new ReadTelrovexChartLiveOperation(_repository, _comManager, _timeoutTimer, device, isFirstSample);

                // When the device is neither a Multisense nor a Telrovex detector, no new
                // operation is assigned here, and these lines act on whatever _currentOperation
                // already holds.
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.PropertyChanged += _currentOperation_PropertyChanged;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    if (device is MultisenseDetector)
                        _pendingOperation.Enqueue(new ReadMultisenseChartLiveOperation(_repository, _comManager, _timeoutTimer, device, isFirstSample));
                    else if (device is TelrovexDetector)
                        _pendingOperation.Enqueue(new ReadTelrovexChartLiveOperation(_repository, _comManager, _timeoutTimer, device, isFirstSample));
                }
            }
            else
                throw new InvalidOperationException("SM_ERR_CHART");
        }
        #endregion

        #region Short Poll

        /// <summary>
        /// Starts the asynchronous operation of a device Quick Query.
        /// </summary>
        /// <param name="deviceAddress">The address of the device we want to know its basic status.</param>
        public void StartQuickQuery(byte deviceAddress)
        {
            // Queries by raw address, without a Device object, and reports under
            // ReadingQuickQuery.
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.ReadingQuickQuery;
                _commandDevice = null;
                // The repository is passed in so the operation can work with the device at that
                // address.
                _currentOperation = new ReadQuickQueryOperation(_repository, _comManager, _timeoutTimer, deviceAddress);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;

                _currentOperation.PropertyChanged += _currentOperation_PropertyChanged;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new ReadQuickQueryOperation(_repository, _comManager, _timeoutTimer, deviceAddress)); 
                }
            }
            else
                throw new InvalidOperationException("SM_ERR_SCAN");
        }
        
        /// <summary>
        /// Starts the asynchronous operation of a device Short Poll.
        /// </summary>
        /// <param name="device">The device we want to know its basic status.</param>
        public void StartShortPoll(Device device)
        {
            // _commandDevice is cleared for this read.
            if (CurrentState == MainState.Idle)
            {
                // Enters ReadingShortPoll, a live state. In that state HandleMessageReceived
                // forwards every message to the operation, including short responses.
                CurrentState = MainState.ReadingShortPoll;
                _commandDevice = null;
                _currentOperation = new ReadShortPollOperation(_repository, _comManager, _timeoutTimer, device);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;

                _currentOperation.PropertyChanged += _currentOperation_PropertyChanged;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new ReadShortPollOperation(_repository, _comManager, _timeoutTimer, device));
                }
            }
            else
                throw new InvalidOperationException("SM_ERR_SHORTPOLL");
        }
        #endregion

        #region Save/Restore Settings

        /// <summary>
        /// Saves function settings to the given path with no target device.
        /// </summary>
        public void StartSaveFunctionSettings(string path)
        {
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.SavingFunctionSettings;
                _commandDevice = null;

                _currentOperation = new StartSaveFunctionSettingsOperation(_repository, _comManager, _timeoutTimer, path);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;

                _currentOperation.PropertyChanged += _currentOperation_PropertyChanged;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new StartSaveFunctionSettingsOperation(_repository, _comManager, _timeoutTimer, path));
                }
            }
            else
                throw new InvalidOperationException("SM_ERR_SAVE_SETTINGS");
        }

        /// <summary>
        /// The password defaults to -1 and is handed to the restore operation unchanged.
        /// </summary>
        public void StartRestoreFunctionSettings(string path, int? password = -1)
        {
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.RestoringFunctionSettings;
                _commandDevice = null;

                _currentOperation = new RestoreFunctionSettingsOperation(_repository, _comManager, _timeoutTimer, path, password);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;

                _currentOperation.PropertyChanged += _currentOperation_PropertyChanged;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new RestoreFunctionSettingsOperation(_repository, _comManager, _timeoutTimer, path, password)); 
                }
            }
            else
                throw new InvalidOperationException("SM_ERR_WRITINGSETTINGS");
        }
        #endregion

        #region Latch Relays

        /// <summary>
        /// Besides the live states, a latch request is also queued while another latch is running.
        /// </summary>
        public void LatchRelays(Device device)
        {
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.LatchingRelays;
                _commandDevice = device;

                _currentOperation = new LatchRelaysOperation(_repository, _comManager, _timeoutTimer, _commandDevice);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.PropertyChanged += _currentOperation_PropertyChanged;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive ||
                     CurrentState == MainState.LatchingRelays)
            {
                // The queued latch uses the method's device argument, since _commandDevice is not
                // set on this path.
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new LatchRelaysOperation(_repository, _comManager, _timeoutTimer, device)); 
                }
            }
            else
                throw new InvalidOperationException("SNETCMD_LATCHRELAY");
        } 

        #endregion

        #region Set Language Text

        /// <summary>
        /// Leaves _commandDevice unchanged; the text comes from the file at filePath.
        /// </summary>
        public void SetLanguageText(string filePath)
        {
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.SettingLanguageText;

                // PropertyChanged is hooked so file progress from the operation reaches Core's
                // FileProgress.
                _currentOperation = new SetLanguageTextOperation(_repository, _comManager, _timeoutTimer, filePath);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.PropertyChanged += _currentOperation_PropertyChanged;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new SetLanguageTextOperation(_repository, _comManager, _timeoutTimer, filePath));
                }
            }
            else
                throw new InvalidOperationException("SNETCMD_LANGUAGE");
        }

        #endregion

        #region Sense NET Bus Operations

        /// <summary>
        /// Starts listening on the bus. The listen operation learns that the session has changed
        /// through HandleListenSessionChanged.
        /// </summary>
        public void StartListenSenseNETBus()
        {
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.Listening;

                _currentOperation = new StartListenOperation(_comManager, _timeoutTimer);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;

                _currentOperation.PropertyChanged += _currentOperation_PropertyChanged;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new StartListenOperation(_comManager, _timeoutTimer));
                }
            }
            else
                throw new InvalidOperationException("ERR_NOTLISTENING");
        }

        /// <summary>
        /// Stop listening is accepted only from Idle or queued from a live state, so it is refused
        /// while the Core is still in the Listening state.
        /// </summary>
        public void StopListenSenseNETBus()
        {
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.StoppingListen;

                _currentOperation = new StopListenOperation(_comManager, _timeoutTimer);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;

                _currentOperation.PropertyChanged += _currentOperation_PropertyChanged;
                _currentOperation.Start();
            }
            else if (CurrentState == MainState.ReadingHistogram ||
                     CurrentState == MainState.ReadingShortPoll ||
                     CurrentState == MainState.ReadingChartLive)
            {
                if (_pendingOperation.Count != 1)
                {
                    _pendingOperation.Enqueue(new StopListenOperation(_comManager, _timeoutTimer));
                }
            }
            else
                throw new InvalidOperationException("SM_ERR_STOPLISTEN");
        }

        #endregion

        #region Upgrade Firmware

        /// <summary>
        /// Firmware upgrades are never queued, only started from Idle. The device is cast to
        /// MultisenseDisplay, so any other device type is passed as null.
        /// </summary>
        public void StartFirmwareUpgrade(Device device, string folderPath, bool autoReboot, UpgradeMode mode)
        {
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.UpgradingFirmware;
                // The same as-cast result is stored as _commandDevice and passed to the operation.
                _commandDevice = device as MultisenseDisplay;

                _currentOperation = new UpgradeFirmwareOperation(_repository, _comManager, _timeoutTimer, device as MultisenseDisplay, folderPath, autoReboot, mode);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.PropertyChanged += _currentOperation_PropertyChanged;
                _currentOperation.Start();
            }
            else
                throw new InvalidOperationException("SM_ERR_UPGRADING");
        }

        /// <summary>
        /// Same as the overload above, with a specific release passed to the upgrade operation.
        /// </summary>
        public void StartFirmwareUpgrade(Device device, string folderPath, Release release, bool autoReboot, UpgradeMode mode)
        {
            if (CurrentState == MainState.Idle)
            {
                CurrentState = MainState.UpgradingFirmware;
                _commandDevice = device as MultisenseDisplay;


                _currentOperation = new UpgradeFirmwareOperation(_repository, _comManager, _timeoutTimer, device as MultisenseDisplay, folderPath, release, autoReboot, mode);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.PropertyChanged += _currentOperation_PropertyChanged;
                _currentOperation.Start();
            }
            else
                throw new InvalidOperationException("SM_ERR_UPGRADING");
        }

        /// <summary>
        /// Cancellation applies only while UpgradingFirmware; the state changes only when the
        /// operation reports its finish.
        /// </summary>
        public void CancelFirmwareUpgrade()
        {
            if (CurrentState == MainState.UpgradingFirmware)
            {
                _currentOperation.Cancel();
            }
            else
                throw new InvalidOperationException("SM_ERR_CANCEL_UPGRADE");
        }

        #endregion
        #endregion

        /// <summary>
        /// Cancels the current operation being executed in the core, and sets the core's state to Idle. It is used, for
        /// example, when the application shuts down, and the core's operation is required to be cancelled and restarted.
        /// </summary>
        public void ResetState()
        {
            // Does nothing when no operation exists. Otherwise it sets Idle first, then asks the
            // operation to cancel, without unhooking it.
            if (_currentOperation != null)
            {
                CurrentState = MainState.Idle;
                _currentOperation.Cancel();
            }
        }
        #endregion

        #region Private/Internal methods
        #region Event handlers

        /// <summary>
        /// Connection changes go to connect and disconnect operations. For any other operation, a
        /// CommunicationRemoteModelException tears down the session and any other change only stops
        /// the timeout timer.
        /// </summary>
        void HandleConnectionChanged(object sender, ConnectionEventArgs e)
        {
            if (_currentOperation == null)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleConnectionChanged",
                    "ConnectedChanged. CurrentOperation: null");
            }
            else
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), "HandleConnectionChanged",
                                     "ConnectedChanged. CurrentOperation: " + _currentOperation.ToString());
            }
            
            // Only ConnectingOperation and DisconnectingOperation receive connection changes
            // directly; a null current operation fails both tests.
            if (_currentOperation is ConnectingOperation || _currentOperation is DisconnectingOperation)
            {
                if (e.DisplayAddress.HasValue)
                {
                    // When the link reports a display address, a display model is built from the
                    // type and PCI version in the event. That display becomes _commandDevice and
                    // is later handed to StartInitialMultisenseSequenceOperation.
                    _commandDevice = new MultisenseDisplay(e.DisplayAddress.Value);
                    _commandDevice.Settings.DevInfo = new DeviceInfoMultisense();
                    _commandDevice.Settings.DevInfo.DeviceType = (DeviceType)e.DisplayType;
                    ((DeviceInfoMultisense)_commandDevice.Settings.DevInfo).PCIProtocolVersion = e.PCIVersion.ToString();
                    
                }

                _currentOperation.HandleConnectionChanged(e);
            }
            else
            {
                // The exact type is compared, so only CommunicationRemoteModelException itself
                // matches, not subclasses; a null Error falls through to the else branch.
                if (e.Error?.GetType() == typeof(CommunicationRemoteModelException))
                {
                    _timeoutTimer.Stop();
                    if (_currentOperation != null)
                    {
                        _currentOperation.OperationFinished -= _currentOperation_OperationFinished;
                        _currentOperation.PropertyChanged -= _currentOperation_PropertyChanged;
                    }

                    // The operation is unhooked before being dropped, so a late finish event from
                    // it can no longer reach Core.
                    _currentOperation = null;

                    if (CurrentState != MainState.Disconnected)
                    {
                        CurrentState = MainState.Disconnected;
                        OnOperationFinished(MainState.Disconnected,
                            new CommunicationRemoteModelException(e.Error.Message));
                    }
                }
                else
                {
                    // Any other connection change outside a connect or disconnect operation only
                    // stops the timeout and is traced as an error.
                    _timeoutTimer.Stop();
                    DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleConnectionChanged",
                        "Connection timeout has expired before the OK confirmation.");
                }
            }
        }

        /// <summary>
        /// Every sent message is traced, then given to the current operation, which reacts to it,
        /// for example by timing the reply.
        /// </summary>
        void HandleMessageSent(object sender, MessageExchangedEventArgs e)
        {
            string messageString = DebugTrace.ConvertMessageBytesToString(e.Message);

            DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), "HandleMessageSent", 
                "MessageSent: " + messageString);

            if (_currentOperation == null)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageSent",
                                     "Current Operation is null in HandleMessageSent method.");
            }
            else
            {
                // Forwarded only when an operation exists; otherwise the send is traced as an
                // error and ignored.
                _currentOperation.HandleMessageSent(e.Message);
            }
        }

        /// <summary>
        /// Decides which incoming messages reach the current operation. Response-type frames stop
        /// the timeout and are always forwarded. Network scans, status reads and short polls
        /// receive everything. With no operation, a short response updates the matching repository
        /// device directly.
        /// </summary>
        void HandleMessageReceived(object sender, MessageExchangedEventArgs e)
        {
            string messageString = DebugTrace.ConvertMessageBytesToString(e.Message);

            DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), "HandleMessageReceived",
                "MessageReceived: " + messageString);

            // A message whose trace text is empty is dropped before any decoding.
            if (messageString.Count() == 0) 
            {
                return;
            }

            // A frame counts as a reply here when it is not a short poll, short response or
            // command-module special message and either starts with a response-type start
            // character or carries a Nack.
            if (!SenseNETMessageDecoding.IsShortPollOrShortResponse(e.Message) &&
                 !SenseNETMessageDecoding.IsCommandModuleSpecialMessage(e.Message) &&
                (SenseNETDecodingTools.DecodeStartChar(e.Message) == StartChar.Response || 
                SenseNETDecodingTools.DecodeStartChar(e.Message) == StartChar.NackResponse || 
                SenseNETDecodingTools.DecodeStartChar(e.Message) == StartChar.BasicResponse ||
                SenseNETDecodingTools.DecodeStartChar(e.Message) == StartChar.LongMessage || e.Nack != null))
            {
                // The timeout is stopped before forwarding, so an operation that sends its next
                // request restarts it from zero.
                _timeoutTimer.Stop();
                if (_currentOperation == null)
                {
                    DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), "HandleMessageReceived",
                        "Current Operation is null in HandleMessageReceived method.");
                } else
                {
                    _currentOperation.HandleMessageReceived(e.Message, e.Nack);
                }
            }
            else if (_currentOperation != null &&
                _currentOperation.Operation == MainState.NetworkScanning)
            {
                // Network scans get every frame, including ones the reply test above rejected.
                _currentOperation.HandleMessageReceived(e.Message, e.Nack);
            }
            else if (_currentOperation != null &&
                (_currentOperation.Operation == MainState.ReadingStatus ||
                    _currentOperation.Operation == MainState.ReadingShortPoll))
            {
                // Status and short-poll operations also get every frame, because their answers can
                // be short responses.
                _currentOperation.HandleMessageReceived(e.Message, e.Nack);
            }
            else if (_currentOperation == null && e.Message.Length == 11 && e.Message[0] == 0x40)
            {
                // Unsolicited short response with no running operation: an 11-byte frame whose
                // first byte is 0x40. The device address is the second byte minus 0x80, so 0x85
                // maps to address 5; an unknown address is ignored.
                Device device = _repository.DeviceCollection.Where(x => x.Address == e.Message[1] - 0x80).FirstOrDefault();
                if (device != null)
                {
                    // The three outputs start at zero and are filled by DecodeShortResponse
                    // through out parameters.
                    byte faultFlags = 0, outputAverage = 0;
                    BasicStatusFlags alarmStatus = 0;

                    SenseNETMessageDecoding.DecodeShortResponse(e.Message, out alarmStatus, out faultFlags, out outputAverage);
                    device.ExtendedStatus = SenseNETProtocolToModelConverter.ConvertExtendedStatus(alarmStatus, (FaultFlags)faultFlags);

                    // Detector output is only updated when the Fault flag is clear, and is scaled
                    // from 0..255 to a percentage: 255 gives 100.0 and 128 gives about 50.2.
                    if (device is Detector && !alarmStatus.HasFlag(BasicStatusFlags.Fault))
                    {
                        ((Detector)device).DevHistogram.DetectorOutput = outputAverage * 100.0 / 255;
                        ((Detector)device).ExtendedStatus.AlarmStatus = SenseNETProtocolToModelConverter.ConvertExtendedStatus(alarmStatus).AlarmStatus;
                    }                        
                }
            }
        }

        /// <summary>
        /// Listen-session changes are passed to the current operation as a sent event with a null
        /// message.
        /// </summary>
        void HandleListenSessionChanged(object sender, ListenSessionEventArgs e)
        {
            DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), "HandleListenSessionChanged",
                                     "Listen/Stop Listen session event received.");

            if (_currentOperation == null)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), "HandleListenSessionChanged",
                                     "Current Operation is null in HandleMessageSent method.");
            }
            else
            {
                // The listen and stop-listen operations get the null message through
                // HandleMessageSent.
                _currentOperation.HandleMessageSent(null);
            }
        }

        /// <summary>
        /// A timeout tick is handed to the current operation only while the timer is still enabled,
        /// and the timer is stopped before the hand-off.
        /// </summary>
        void HandleTimeoutTimerTick(object sender, EventArgs e)
        {
            DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleTimeoutTimerTick",
                "Core timeout expired.");

            // A tick that arrives after the timer has already been stopped, for example just after
            // a reply stopped it, is ignored.
            if (!_timeoutTimer.IsEnabled)
                return;

            // Stopping before the hand-off means the operation must restart the timer if it
            // retries.
            _timeoutTimer.Stop();

            if (_currentOperation != null)
            {
                _currentOperation.HandleTimeoutExpired();
            }
        }

        /// <summary>
        /// Re-raises the running operation's property changes under Core's own property names, so
        /// bindings on Core refresh. Names not listed here are ignored.
        /// </summary>
        void _currentOperation_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "UserRequest")
            {
                OnPropertyChanged(() => UserRequest);
            }
            else if (e.PropertyName == "ReceptionProgress")
            {
                OnPropertyChanged(() => ReceptionProgress);
            }
            else if (e.PropertyName == "FileProgress")
            {
                OnPropertyChanged(() => FileProgress);
            }
            else if (e.PropertyName == "CurrentAddressInProgress")
            {
                OnPropertyChanged(() => CurrentAddressInProgress);
            }
            else if (e.PropertyName == "SubOperation")
            {
                // The operation's SubOperation is published as CurrentSubstate.
                OnPropertyChanged(() => CurrentSubstate);
            }
            else if (e.PropertyName == "DynamicFileDownload")
            {
                OnPropertyChanged(() => DynamicFileDownload);
            }
        }

        /// <summary>
        /// Settles a finished operation. It restores the heartbeat, unhooks and clears the
        /// operation, then either reconnects by IP, starts the initial Multisense sequence, or
        /// updates CurrentState and raises OperationFinished. When the link is RS-485 and neither
        /// chain applies, the state and the event are left unchanged.
        /// </summary>
        void _currentOperation_OperationFinished(object sender, OperationFinishedEventArgs e)
        {
            if (_currentOperation == null)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), "_currentOperation_OperationFinished",
                                     "CurrentOperation: null");
            }
            else
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), "_currentOperation_OperationFinished",
                                     "Operation Finished: " + _currentOperation.ToString());
            }

            // Heartbeat is turned back on after every operation, undoing the chart-record read
            // that switched it off.
            _comManager.ShallContinueHeartbeat = true;
            _currentOperation.OperationFinished -= _currentOperation_OperationFinished;
            _currentOperation.PropertyChanged -= _currentOperation_PropertyChanged;

            // The finished operation's kind is kept before the field is cleared, because the state
            // mapping below depends on it.
            MainState savedState = _currentOperation.Operation;
            _currentOperation = null;

            // A non-null Ip asks for a reconnect. The finish event is raised first, then a new
            // ConnectingOperation with the extra true flag starts and the state goes back to
            // Connecting.
            if (e.Ip != null)
            {
                if (e.ErrorId != null)
                {
                    OnOperationFinished(e.Operation, e.ErrorId, e.Error);
                }
                else
                {
                    OnOperationFinished(e.Operation, e.Error);
                }

                CurrentState = MainState.Connecting;
                _currentOperation = new ConnectingOperation(e.Ip, e.TcpPort, _timeoutTimer, _comManager, true);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.Start();
            }
            else if (e.StartInitialSequence)
            {
                // After a Multisense connection, the initial sequence runs under Connecting, using
                // the saved password and the display built in HandleConnectionChanged. No finish
                // event is raised until that sequence itself finishes.
                CurrentState = MainState.Connecting;
                // _connectionPassword.Value requires that a password was stored, which only
                // ConnectUSB and ConnectEthernet do.
                _currentOperation = new StartInitialMultisenseSequenceOperation(_repository, _timeoutTimer, _comManager, _connectionPassword.Value, _commandDevice);
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.Start();
            }
            else if(_comManager.IsRS485Connection == false)
            {
                // A connect that fails leaves Core Disconnected; a connect without error makes it
                // Idle.
                if (savedState == MainState.Connecting)
                {
                    if (e.Error == null)
                    {
                        CurrentState = MainState.Idle;
                    }
                    else
                    {
                        CurrentState = MainState.Disconnected;
                    }
                }
                else if (savedState == MainState.Disconnecting)
                {
                    // Inverse of the connect case: a failed disconnect keeps the session usable in
                    // Idle, and a successful one ends in Disconnected.
                    if (e.Error != null)
                    {
                        CurrentState = MainState.Idle;
                    }
                    else
                    {
                        CurrentState = MainState.Disconnected;
                    }
                }
                else
                {
                    CurrentState = MainState.Idle;
                }

                // Operations that report failed device ids use the list overload; all others raise
                // the plain event.
                if (e.ErrorId != null)
                {
                    OnOperationFinished(e.Operation, e.ErrorId, e.Error);
                }
                else
                {
                    OnOperationFinished(e.Operation, e.Error);
                }
            }
            
        }
        #endregion

        /// <summary>
        /// Creates the periodic timer that drains the one-slot pending queue; it starts at
        /// construction and is never stopped here.
        /// </summary>
        void InitializeTimerPendingOperation()
        {
            // Created with ApplicationIdle dispatcher priority and an interval of 200, then
            // started at once.
            _pendingOperationTimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle);
            _pendingOperationTimer.Interval = 200;
            _pendingOperationTimer.Tick += TimerPendingOperationTick;
            _pendingOperationTimer.Start();
        }

        /// <summary>
        /// Starts the queued operation only when Core is Idle and exactly one request is waiting;
        /// otherwise the tick does nothing.
        /// </summary>
        public void TimerPendingOperationTick(object sender, EventArgs e)
        {  
            // Waiting for Idle means a request queued during a live read starts only after that
            // read has finished and been settled.
            if (CurrentState == MainState.Idle && _pendingOperation.Count == 1)
            {
                _currentOperation = _pendingOperation.Dequeue();
                // Core takes the state the operation reports as its Operation, since the request
                // method that queued it never set one.
                CurrentState = _currentOperation.Operation;
                _currentOperation.OperationFinished += _currentOperation_OperationFinished;
                _currentOperation.PropertyChanged += _currentOperation_PropertyChanged;
                _currentOperation.Start();
            }            
        }
        #endregion
        /// <summary>
        /// Writes an information trace line tagged with the Core's ToString and the given
        /// description.
        /// </summary>
        void TraceEvent(string eventDescription)
        {
            DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), "TraceEvent",
                                 eventDescription);
        }
        #endregion
    }
}
