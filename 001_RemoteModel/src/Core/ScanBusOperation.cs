using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Helpers;
using RemoteModel.Model;
using SenseNET;

namespace RemoteModel.Core
{
    /// <summary>
    /// Scans the bus from the start to the end address, one address at a time, with the quick
    /// query polls: Query V2, then Query V3 for a Multisense device. An address that stays silent
    /// for the scan timeout is polled again up to the number of retries and then skipped. Each
    /// address scanned is settled in the repository: the device that answered replaces the one
    /// held there, and a silent address loses its device. A pause or a cancel takes effect once
    /// the address in progress is settled; a cancelled scan ends with UserRequest Aborted and no
    /// error.
    /// </summary>
    public class ScanBusOperation : BaseOperation
    {
        #region Attributes

        byte _startAddress;
        byte _endAddress;
        int _retries;
        int _scanTimeout;

        /// <summary>
        /// Query sent to the address in progress.
        /// </summary>
        ScanState _scanState;

        /// <summary>
        /// Polls left to the address in progress after the current one.
        /// </summary>
        int _retriesLeft;

        #endregion

        #region Constructor

        public ScanBusOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, byte startAddress, byte endAddress, int retries, int scanTimeout)
        {
            Operation = MainState.BusScanning;
            _repository = repository;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _startAddress = startAddress;
            _endAddress = endAddress;
            _retries = retries;
            _scanTimeout = scanTimeout;
        }

        #endregion

        #region Operation Interface

        /// <summary>
        /// Polls the start address.
        /// </summary>
        public override void Start()
        {
            UserRequest = AsyncUserRequest.None;
            ReceptionProgress = 0;
            Query(_startAddress);
        }

        /// <summary>
        /// The scan stops once the address in progress is settled.
        /// </summary>
        public override void Pause()
        {
            if (UserRequest == AsyncUserRequest.None)
            {
                UserRequest = AsyncUserRequest.Pausing;
            }
        }

        /// <summary>
        /// A paused scan goes on with the next address; a scan still pausing just goes on.
        /// </summary>
        public override void Resume()
        {
            if (UserRequest == AsyncUserRequest.Paused)
            {
                UserRequest = AsyncUserRequest.None;
                Next();
            }
            else if (UserRequest == AsyncUserRequest.Pausing)
            {
                UserRequest = AsyncUserRequest.None;
            }
        }

        /// <summary>
        /// A paused scan ends at once; a running one once the address in progress is settled.
        /// </summary>
        public override void Cancel()
        {
            if (UserRequest == AsyncUserRequest.Paused)
            {
                UserRequest = AsyncUserRequest.Aborted;
                OnOperationFinished(Operation, null);
            }
            else if (UserRequest != AsyncUserRequest.Aborted)
            {
                UserRequest = AsyncUserRequest.Aborting;
            }
        }

        /// <summary>
        /// Once the poll is out, the address has the scan timeout to answer.
        /// </summary>
        public override void HandleMessageSent(byte[] message)
        {
            if (_commandState == CommandState.SendingCommand)
            {
                _commandState = CommandState.WaitingForResponse;
                _timeoutTimer.Stop();
                _timeoutTimer.Start(_scanTimeout);
            }
            else
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleMessageSent", "Unexpected message sent in scan bus operation.");
            }
        }

        /// <summary>
        /// A silent address is polled again while retries are left, then settled as empty.
        /// </summary>
        public override void HandleTimeoutExpired()
        {
            if (_commandState == CommandState.Idle)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleTimeoutExpired", "Unexpected timeout in scan bus operation.");
            }
            else if (_retriesLeft > 0)
            {
                _retriesLeft--;
                Send(_scanState);
            }
            else
            {
                Settle(null);
            }
        }

        /// <summary>
        /// A V2 reply settles a Telrovex device or asks a Multisense one for its V3 reply; a V3
        /// reply settles the Multisense device. A NACK counts as silence. Replies from other
        /// addresses or to other polls are ignored and the wait goes on.
        /// </summary>
        public override void HandleMessageReceived(byte[] message, PCInterfaceProtocol.NACKErrorCode? nack)
        {
            if (_commandState != CommandState.WaitingForResponse)
            {
                return;
            }

            if (nack != null)
            {
                HandleTimeoutExpired();
                return;
            }

            Command expected = _scanState == ScanState.QueryingV2 ? Command.QueryV2 : Command.QueryV3;
            if (!(SenseNETProtocol.IsValidMsg(message) && SenseNETProtocol.IsExpectedMsg(expected, _commandAddress, message)))
            {
                _timeoutTimer.Start(_scanTimeout);
                return;
            }

            try
            {
                if (_scanState == ScanState.QueryingV2)
                {
                    bool isMultisense;
                    Device device = SenseNETProtocolToModelConverter.CreateNewDevice(SenseNETMessageDecoding.DecodeQueryResponse(message), _commandAddress, out isMultisense);
                    if (isMultisense)
                    {
                        _retriesLeft = _retries;
                        Send(ScanState.QueryingV3);
                    }
                    else
                    {
                        Settle(device);
                    }
                }
                else
                {
                    Settle(SenseNETProtocolToModelConverter.CreateNewMSDevice(SenseNETMessageDecoding.DecodeQueryV3Response(message), _commandAddress));
                }
            }
            catch (SenseNETProtocolException ex)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, this.ToString(), "HandleMessageReceived", "SenseNETProtocolException catched in Query response processing. Address: " + _commandAddress + ". Exception: " + ex.Message);
                Settle(null);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Starts on an address with a Query V2 poll.
        /// </summary>
        private void Query(byte address)
        {
            _commandAddress = address;
            CurrentAddressInProgress = address;
            _retriesLeft = _retries;
            Send(ScanState.QueryingV2);
        }

        /// <summary>
        /// Sends the query to the address in progress. The send itself may take the PCI command
        /// timeout.
        /// </summary>
        private void Send(ScanState query)
        {
            _scanState = query;
            _commandState = CommandState.SendingCommand;
            _timeoutTimer.Start(Timeouts.SendSNThroughPCI);
            _comManager.SendSenseNETMessage(_commandSent = query == ScanState.QueryingV2
                ? SenseNETMessageEncoding.CreateQueryV2Poll(_commandAddress)
                : SenseNETMessageEncoding.CreateQueryV3Poll(_commandAddress));
        }

        /// <summary>
        /// Puts the address's answer in the repository (null: no device there) and moves on.
        /// </summary>
        private void Settle(Device device)
        {
            _commandState = CommandState.Idle;
            _timeoutTimer.Stop();
            if (_repository.GetDevice(_commandAddress) != null)
            {
                _repository.RemoveDevice(_commandAddress);
            }
            if (device != null)
            {
                _repository.AddDevice(device);
            }
            CalculateReceptionProgressPercentage(_commandAddress - _startAddress + 1, _endAddress - _startAddress + 1);
            Next();
        }

        /// <summary>
        /// Polls the next address unless the scan is done, pausing or cancelled.
        /// </summary>
        private void Next()
        {
            if (UserRequest == AsyncUserRequest.Aborting)
            {
                UserRequest = AsyncUserRequest.Aborted;
                OnOperationFinished(Operation, null);
            }
            else if (UserRequest == AsyncUserRequest.Pausing)
            {
                UserRequest = AsyncUserRequest.Paused;
            }
            else if (_commandAddress >= _endAddress)
            {
                _scanState = ScanState.Idle;
                OnOperationFinished(Operation, null);
            }
            else
            {
                Query((byte)(_commandAddress + 1));
            }
        }

        #endregion
    }
}
