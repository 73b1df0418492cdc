/*
 * Defines the common shape of an operation run against a device: the fields derived operations
 * fill in their constructors, bindable progress properties, and the OperationFinished event that
 * reports an outcome. The expected order is Start, which sends the first message and arms the
 * timer, followed by the transport callbacks HandleMessageSent, HandleMessageReceived,
 * HandleConnectionChanged and HandleTimeoutExpired. Each derived operation moves its own
 * _commandState through these callbacks and reports through one of the OnOperationFinished
 * overloads, each of which builds a different OperationFinishedEventArgs. Pause, Resume, Cancel
 * and the handlers other than the timeout handler do nothing unless overridden.
 */
namespace RemoteModel.Core
{
    using Business;
    using Communications;
    using Exceptions;
    using Helpers;
    using Model;
    using PCInterfaceProtocol;
    using SenseNET;
    using System;
    using System.Collections.Generic;
    using System.Net;

    /// <summary>
    /// Derives from BindableBase so that the property setters, through SetProperty, notify bound
    /// views when a value changes.
    /// </summary>
    public abstract class BaseOperation : BindableBase
    {
        #region Fields

        /// <summary>
        /// Transport used by derived operations to send polls or open connections; set in each
        /// derived constructor.
        /// </summary>
        protected IComManager _comManager;

        /// <summary>
        /// Timer whose expiry arrives as HandleTimeoutExpired; derived operations start, stop and
        /// restart it as they move between states.
        /// </summary>
        protected ITimer _timeoutTimer;

        /// <summary>
        /// Device store that read operations write decoded results into, looked up by device
        /// address.
        /// </summary>
        protected IDeviceRepository _repository;

        /// <summary>
        /// This field contains a record of the permited commands for this operation.
        /// </summary>
        protected AsyncUserRequest _userRequests = AsyncUserRequest.None;

        private double _receptionProgress;

        private byte _currentAddressInProgress;

        private FileProgressInfo _fileProgress;

        private bool _dynamicFileDownload;

        private MainState _subOperation;

        /// <summary>
        /// Send/wait state that each derived operation checks in its callbacks, to tell an expected
        /// event from a stray one.
        /// </summary>
        protected CommandState _commandState;
        /// <summary>
        /// Target device; derived operations read its Address to build polls and to match replies.
        /// </summary>
        protected Device _commandDevice;
        protected byte _commandAddress;
        protected byte[] _commandSent;

        /// <summary>
        /// Milliseconds an operation waits for the reply to a command it has sent.
        /// </summary>
        protected const int ResponseTimeout = Timeouts.SendCommand;

        #endregion

        #region Public Properties

        public double ReceptionProgress
        {
            get
            {
                return _receptionProgress;
            }

            set
            {
                SetProperty(ref _receptionProgress, value);
            }
        }

        public byte CurrentAddressInProgress
        {
            get
            {
                return _currentAddressInProgress;
            } 

            set
            {
                SetProperty(ref _currentAddressInProgress, value);
            }
        }

        public AsyncUserRequest UserRequest
        {
            get
            {
                return _userRequests;
            }

            set
            {
                SetProperty(ref _userRequests, value);
            }
        }

        public FileProgressInfo FileProgress
        {
            get
            {
                return _fileProgress;
            }

            set
            {
                SetProperty(ref _fileProgress, value);
            }
        }

        public bool DynamicFileDownload
        {
            get
            {
                return _dynamicFileDownload;
            }

            set
            {
                SetProperty(ref _dynamicFileDownload, value);
            }
        }

        public MainState Operation { get; protected set; }

        public MainState SubOperation
        {
            get
            {
                return _subOperation;
            }

            set
            {
                SetProperty(ref _subOperation, value);
            }
        }

        #endregion

        #region Events

        public event EventHandler<OperationFinishedEventArgs> OperationFinished;

        #endregion

        #region Public Methods: Start, Handlers...

        /// <summary>
        /// Must send the first message and arm _timeoutTimer; all later progress arrives through
        /// the handlers.
        /// </summary>
        public abstract void Start();

        public virtual void Pause()
        {
        }

        public virtual void Resume()
        {
        }

        public virtual void Cancel()
        {
        }

        public virtual void HandleConnectionChanged(ConnectionEventArgs e)
        {
        }

        public virtual void HandleMessageSent(byte[] message)
        {
        }

        /// <summary>
        /// nack is non-null when the transport reports a negative acknowledgement instead of a
        /// reply; derived operations check it before decoding message.
        /// </summary>
        public virtual void HandleMessageReceived(byte[] message, NACKErrorCode? nack = null)
        {
        }

        public abstract void HandleTimeoutExpired();

        /// <summary>
        /// Converts progress into a percentage of range, and a range of zero or less falls back to
        /// 100: 30 of 120 gives 25, while 30 with range 0 gives 30.
        /// </summary>
        protected void CalculateReceptionProgressPercentage(double progress, double range = 100)
        {
            if (range <= 0)
            {
                range = 100;
            }

            ReceptionProgress = (progress * 100) / range;
        }

        /// <summary>
        /// Each overload raises OperationFinished synchronously with this operation as sender; with
        /// no subscriber the result is dropped.
        /// </summary>
        protected virtual void OnOperationFinished(MainState operation, Exception error = null)
        {
            var e = new OperationFinishedEventArgs(operation, error);
            if (OperationFinished != null)
            {
                OperationFinished(this, e);
            }
        }

        /// <summary>
        /// Success is decided by the error list, where an empty list means success; idError must
        /// not be null, since the event args read its Count.
        /// </summary>
        protected virtual void OnOperationFinished(MainState operation, List<int> idError, Exception error = null)
        {
            var e = new OperationFinishedEventArgs(operation, idError, error);
            if (OperationFinished != null)
            {
                OperationFinished(this, e);
            }
        }

        /// <summary>
        /// Reports a new address and port to connect to; the resulting args mark success whatever
        /// idError holds.
        /// </summary>
        protected virtual void OnOperationFinished(MainState operation, List<int> idError, IPAddress ip, int tcpPort)
        {
            var e = new OperationFinishedEventArgs(operation, idError, ip, tcpPort);
            if (OperationFinished != null)
            {
                OperationFinished(this, e);
            }
        }

        /// <summary>
        /// Carries only the operation and whether the initial sequence should start next.
        /// </summary>
        protected virtual void OnOperationFinished(MainState operation, bool startInitialSequence)
        {
            var e = new OperationFinishedEventArgs(operation, startInitialSequence);
            if (OperationFinished != null)
            {
                OperationFinished(this, e);
            }
        }

        #endregion
    }
}
