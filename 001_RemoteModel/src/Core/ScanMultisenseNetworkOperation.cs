using System.Collections.Generic;
using System.Linq;
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Exceptions;
using RemoteModel.Helpers;
using RemoteModel.Model;
using SenseNET;
using CommandModuleSettings = RemoteModel.Model.CommandModuleSettings;

namespace RemoteModel.Core
{
    /// <summary>
    /// Refreshes the cluster of a display. It reads the display's network maps into the bus setup
    /// of its settings, drops from the repository the devices that left the cluster, and then
    /// sends a Query V3 poll to each cluster address, so every member that answers is held in the
    /// repository with its fresh device information. A silent member is dropped. Core forwards
    /// every received message here, so anything that is not the awaited reply is ignored.
    /// </summary>
    public class ScanMultisenseNetworkOperation : BaseOperation
    {
        #region Attributes

        private MultisenseNetworkScanState _scanState;
        private List<byte> _clusterAddress;
        private int _clusterCount;

        #endregion

        #region Constructor

        public ScanMultisenseNetworkOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, Device device)
        {
            Operation = MainState.NetworkScanning;
            _repository = repository;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _commandDevice = device;
            _commandAddress = device.Address;
        }

        #endregion

        #region Operation Interface

        /// <summary>
        /// Reads the display's network maps.
        /// </summary>
        public override void Start()
        {
            if (_commandDevice.Settings is CommandModuleSettings)
                ((CommandModuleSettings)_commandDevice.Settings).DevBusSetup.IsScanning = true;
            _scanState = MultisenseNetworkScanState.ReadNetwork;
            Send(SenseNETMessageEncoding.CreateReadNetworkMapsPoll(_commandDevice.Address));
        }

        /// <summary>
        /// The maps get the network-map timeout, each member the query timeout.
        /// </summary>
        public override void HandleMessageSent(byte[] message)
        {
            if (_commandState == CommandState.SendingCommand)
            {
                _commandState = CommandState.WaitingForResponse;
                _timeoutTimer.Stop();
                _timeoutTimer.Start(ReplyTimeout);
            }
            else
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleMessageSent", "Unexpected message sent in multisense network scan operation.");
            }
        }

        /// <summary>
        /// A silent display ends the scan with a timeout; a silent member is dropped and the next
        /// one is polled.
        /// </summary>
        public override void HandleTimeoutExpired()
        {
            switch (_scanState)
            {
                case MultisenseNetworkScanState.ReadNetwork:
                    Finish(new TimeoutRemoteModelException());
                    break;
                case MultisenseNetworkScanState.ReadPolling:
                    DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleTimeoutExpired", "Cluster device not answering. Address: " + _commandAddress);
                    _repository.RemoveDevice(_commandAddress);
                    QueryNext();
                    break;
                default:
                    DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleTimeoutExpired", "Unexpected timeout in multisense network scan operation.");
                    break;
            }
        }

        /// <summary>
        /// A NACK to the maps poll ends the scan with a processing error; to a member's poll it
        /// counts as silence.
        /// </summary>
        public override void HandleMessageReceived(byte[] message, PCInterfaceProtocol.NACKErrorCode? nack)
        {
            if (_commandState != CommandState.WaitingForResponse)
            {
                return;
            }

            if (nack != null)
            {
                if (_scanState == MultisenseNetworkScanState.ReadNetwork)
                    Finish(new ResponseProcessingRemoteModelException());
                else
                    HandleTimeoutExpired();
                return;
            }

            Command expected = _scanState == MultisenseNetworkScanState.ReadNetwork ? Command.READ_NETWORK_MAPS : MemberReply;
            if (!(SenseNETProtocol.IsValidMsg(message) && SenseNETProtocol.IsExpectedMsg(expected, _commandAddress, message)))
            {
                // Core stops the timer for any reply, this one included.
                if (!_timeoutTimer.IsEnabled)
                    _timeoutTimer.Start(ReplyTimeout);
                return;
            }

            try
            {
                if (_scanState == MultisenseNetworkScanState.ReadNetwork)
                {
                    bool clusterReportedOnline = false;
                    DeviceBusSetupMultisense busSetup = SenseNETProtocolToModelConverter.ConvertMultisenseNetworkMaps(SenseNETMessageDecoding.DecodeReadNetworkMapsResponse(message, ref clusterReportedOnline));
                    _clusterAddress = Enumerable.Range(1, 127).Where(i => (busSetup.ClusterDevices[i / 8] >> (i % 8) & 1) == 1 && i != _commandDevice.Address).Select(i => (byte)i).ToList();
                    _clusterCount = _clusterAddress.Count;
                    busSetup.Detectors = (byte)_clusterCount;
                    StoreBusSetup(busSetup);
                    foreach (Device gone in _repository.DeviceCollection.Where(d => d.Address != _commandDevice.Address && !_clusterAddress.Contains(d.Address)).ToList())
                        _repository.RemoveDevice(gone.Address);
                    _scanState = MultisenseNetworkScanState.ReadPolling;
                }
                else
                {
                    Device device = DecodeMember(message);
                    _repository.RemoveDevice(_commandAddress);
                    if (device != null)
                        _repository.AddDevice(device);
                }
            }
            catch (SenseNETProtocolException ex)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, this.ToString(), "HandleMessageReceived", "SenseNETProtocolException catched in network scan. Exception: " + ex.Message);
                if (_scanState == MultisenseNetworkScanState.ReadNetwork)
                {
                    Finish(new ResponseProcessingRemoteModelException());
                    return;
                }
            }
            QueryNext();
        }

        #endregion

        #region Network kind

        /// <summary>
        /// Command of a member's reply.
        /// </summary>
        protected virtual Command MemberReply
        {
            get { return Command.QUERY_V3; }
        }

        /// <summary>
        /// Scan progress of the bus setup once the scan is done.
        /// </summary>
        protected virtual int MaxScanProgress
        {
            get { return 1; }
        }

        protected virtual byte[] CreateMemberPoll(byte address)
        {
            return SenseNETMessageEncoding.CreateQueryV3Poll(address);
        }

        /// <summary>
        /// The member that answered, or null when it is no device of this network.
        /// </summary>
        protected virtual Device DecodeMember(byte[] message)
        {
            return SenseNETProtocolToModelConverter.CreateNewMSDevice(SenseNETMessageDecoding.DecodeQueryV3Response(message), _commandAddress);
        }

        /// <summary>
        /// The display takes the maps as its bus setup.
        /// </summary>
        protected virtual void StoreBusSetup(DeviceBusSetupMultisense busSetup)
        {
            if (_commandDevice.Settings is CommandModuleSettings)
                ((CommandModuleSettings)_commandDevice.Settings).DevBusSetup = busSetup;
        }

        #endregion

        #region Private methods

        private int ReplyTimeout
        {
            get { return _scanState == MultisenseNetworkScanState.ReadNetwork ? Timeouts.ReadNetworkMap : Timeouts.ReadQueryResponse; }
        }

        private void Send(byte[] poll)
        {
            _commandState = CommandState.SendingCommand;
            _timeoutTimer.Start(Timeouts.SendSNThroughPCI);
            _comManager.SendSenseNETMessage(_commandSent = poll);
        }

        /// <summary>
        /// Polls the next cluster member, or ends the scan when none is left.
        /// </summary>
        private void QueryNext()
        {
            CalculateReceptionProgressPercentage(_clusterCount - _clusterAddress.Count, _clusterCount);
            if (_clusterAddress.Count == 0)
            {
                Finish(null);
                return;
            }
            _commandAddress = _clusterAddress[0];
            _clusterAddress.RemoveAt(0);
            CurrentAddressInProgress = _commandAddress;
            Send(CreateMemberPoll(_commandAddress));
        }

        private void Finish(System.Exception error)
        {
            _commandState = CommandState.Idle;
            _scanState = MultisenseNetworkScanState.Idle;
            _timeoutTimer.Stop();
            if (_commandDevice.Settings is CommandModuleSettings)
            {
                DeviceBusSetup setup = ((CommandModuleSettings)_commandDevice.Settings).DevBusSetup;
                setup.IsScanning = false;
                if (error == null)
                    setup.ScanProgress = MaxScanProgress;
            }
            OnOperationFinished(Operation, error);
        }

        #endregion
    }
}
