/*
 * Connects to a Multisense display and finds the devices on its cluster through a chain of polls
 * whose phase is held in _connState. Start asks the display for its password block. If the
 * four-digit access code in the reply matches the given password, the network maps are read, and
 * their cluster bitmap becomes a queue of addresses. The display is queried first, and then each
 * queued address is taken from the front, with every decoded device added to the repository.
 * HandleMessageSent restarts the timeout for the current phase, and the operation ends with
 * MainState.Connecting once the queue is empty or the display is an MSUTTOMETER.
 */
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Exceptions;
using RemoteModel.Helpers;
using RemoteModel.Model;
using SenseNET;
using System;
using System.Collections.Generic;
using System.Threading;
using DeviceInfoMultisense = RemoteModel.Model.DeviceInfoMultisense;
using DeviceMultisensePasswords = RemoteModel.Model.DeviceMultisensePasswords;
using MultisenseDisplaySettings = SenseNET.MultisenseDisplaySettings;

namespace RemoteModel.Core
{
    public class StartInitialMultisenseSequenceOperation : BaseOperation
    {
        #region Attributes
        /// <summary>
        /// Highest cluster address scanned. Addresses 1 to 127 are read from map bytes 0 to 15, so
        /// the decoded ClusterDevices must hold at least 16 entries.
        /// </summary>
        private const int MaxAddress = 127;
        /// <summary>
        /// Phase of the sequence. All three handlers switch on it, so it must be changed before the
        /// next poll goes out.
        /// </summary>
        private ConnectionState _connState;
        /// <summary>
        /// Access code to check, compared with the device's code as a zero-padded four-digit
        /// string.
        /// </summary>
        private int? _password;
        /// <summary>
        /// Addresses still to query, in ascending order, consumed from index 0. It stays null until
        /// a cluster map reply is processed, and QueryingCluster is only entered after that.
        /// </summary>
        private List<byte> _clusterAddress;
        /// <summary>
        /// Display polled for passwords and maps. Once its own query reply is decoded, it is
        /// replaced by the new device object added to the repository.
        /// </summary>
        private Device _display;

        #endregion

        #region Constructors

        /// <summary>
        /// Only stores its collaborators and sends nothing; the sequence begins when Start is
        /// called.
        /// </summary>
        public StartInitialMultisenseSequenceOperation(IDeviceRepository repository, ITimer timeoutTimer, IComManager comManager, int password, Device display)
        {
            this.Operation = MainState.Connecting;
            _repository = repository;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _password = password;
            _display = display;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The phase is set before the password poll is sent, so the sent and received handlers
        /// find ReadingAccessCode in place.
        /// </summary>
        public override void Start()
        {
            _timeoutTimer.Start(ResponseTimeout);
            _connState = ConnectionState.ReadingAccessCode;
            _timeoutTimer.Start();
            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateMultisenseProgrammableFunctionPoll(_display.Address, ProgrammableParameters.DISPLAY_PASSWORDS));

        }

        /// <summary>
        /// Restarts the timeout when the interface reports a poll as sent, with a length chosen by
        /// phase: ResponseTimeout for the password read, Timeouts.ReadNetworkMap for the maps and
        /// Timeouts.ReadQueryResponse for each device query.
        /// </summary>
        public override void HandleMessageSent(byte[] message)
        {
            // Message has been sent
            switch (_connState)
            {
                case ConnectionState.ReadingAccessCode:
                    _commandState = CommandState.WaitingForResponse;
                    _timeoutTimer.Stop(); // Stop previous timeout-expiration                    
                    _timeoutTimer.Start(ResponseTimeout);
                    break;
                case ConnectionState.ReadingClusterMap:
                    _commandState = CommandState.WaitingForResponse;
                    _timeoutTimer.Stop(); // Stop previous timeout-expiration                    
                    _timeoutTimer.Start(Timeouts.ReadNetworkMap);
                    break;
                case ConnectionState.QueryingCluster:
                    _commandState = CommandState.WaitingForResponse;
                    _timeoutTimer.Stop(); // Stop previous timeout-expiration                    
                    _timeoutTimer.Start(Timeouts.ReadQueryResponse);
                    break;
                default:
                    DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleMessageSent", "Unexpected message sent in reading multisense chart recording operation.");
                    break;
            }
        }

        /// <summary>
        /// A device that stays silent while the cluster is queried is skipped, and the next address
        /// is polled, so one missing device does not abort discovery. A timeout while reading the
        /// access code or the cluster map ends it with a timeout error, and the interface is then
        /// disconnected.
        /// </summary>
        public override void HandleTimeoutExpired()
        {
            // Response expected timeout expired
            switch (_connState)
            {
                case ConnectionState.ReadingClusterMap:
                    OnOperationFinished(Operation, new TimeoutRemoteModelException());
                    _comManager.Disconnect();
                    break;
                case ConnectionState.QueryingCluster:
                    if (_clusterAddress.Count > 0)
                    {
                        // The next address is taken before the poll is built, and it is removed
                        // only after sending. Each expiry therefore consumes exactly one queued
                        // address.
                        _commandAddress = _clusterAddress[0];
                        _timeoutTimer.Start();
                        _commandState = CommandState.SendingCommand;
                        _connState = ConnectionState.QueryingCluster;
                        _timeoutTimer.Start(ResponseTimeout);
                        _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateQueryV3Poll(_commandAddress));
                        _clusterAddress.RemoveAt(0);
                    }
                    else
                    {
                        // Reaching the end of the queue counts as success even when the last
                        // device never answered, so the operation finishes with no exception.
                        OnOperationFinished(MainState.Connecting);
                    }
                    break;
                case ConnectionState.ReadingAccessCode:
                    OnOperationFinished(Operation, new TimeoutRemoteModelException());
                    _comManager.Disconnect();
                    break;
                default:
                    DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleTimeoutExpired", "Unexpected timeout in connection operation.");
                    break;
            }
        }

        /// <summary>
        /// A NACK ends the operation whatever the phase. NACK_TIMEOUT and any code not listed give
        /// a TimeoutRemoteModelException; protocol and slave NACKs give a
        /// ConnectingRemoteModelException of type SessionException.
        /// </summary>
        public override void HandleMessageReceived(byte[] message, PCInterfaceProtocol.NACKErrorCode? nack)
        {
            if (nack != null)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, this.ToString(), "HandleMessageReceived", "NACK received in initial secuence: " + nack.ToString());
                switch (nack)
                {
                    case PCInterfaceProtocol.NACKErrorCode.NACK_TIMEOUT:
                        OnOperationFinished(this.Operation, new TimeoutRemoteModelException());
                        break;
                    case PCInterfaceProtocol.NACKErrorCode.NACK_PROTOCOL:
                    case PCInterfaceProtocol.NACKErrorCode.NACK_SLAVE:
                        OnOperationFinished(this.Operation, new ConnectingRemoteModelException(ConnectingRemoteModelException.ErrorType.SessionException, "The communication between the PC and the device can not be established."));
                        break;
                    default:
                        OnOperationFinished(this.Operation, new TimeoutRemoteModelException());
                        break;
                }
            }
            else
            {
                switch (_connState)
                {
                    case ConnectionState.ReadingAccessCode:
                        // Stop timeout expiration
                        _timeoutTimer.Stop();

                        // Set through the ref argument, and only read when the reply was
                        // recognised as a password response.
                        bool isCorrectPassword = false;
                        // Response processing
                        if (CanProcessPasswordResponse(message, ref isCorrectPassword))
                        {
                            if (isCorrectPassword)
                            {
                                // Password is valid
                                _connState = ConnectionState.ReadingClusterMap;
                                // It is expected that the device responses in its timeout
                                _timeoutTimer.Start(ResponseTimeout);
                                _timeoutTimer.Start();
                                _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateReadNetworkMapsPoll(_display.Address));
                            }
                            else
                            {
                                // Password invalid
                                _timeoutTimer.Start(3000);
                                // A wrong access code ends the operation with the same exception
                                // type as an unrecognised reply, and the interface is then
                                // disconnected.
                                OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
                                _comManager.Disconnect();
                            }
                        }
                        else
                        {
                            // Response not expected
                            _timeoutTimer.Start(3000);
                            OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
                            _comManager.Disconnect();
                        }
                        break;
                    case ConnectionState.ReadingClusterMap:
                        // Decoding the map may throw SenseNETProtocolException. It is caught below
                        // and reported as a ResponseProcessingRemoteModelException, so a malformed
                        // map ends the operation.
                        try
                        {
                            // Response processing
                            if (CanProcessClusterMapResponse(message))
                            {
                                _timeoutTimer.Start();
                                _commandState = CommandState.SendingCommand;
                                _connState = ConnectionState.QueryingCluster;
                                // The display's own address is queried before any cluster address.
                                // Its reply sets the protocol version, which is therefore in place
                                // before the other devices are queried.
                                _commandAddress = _display.Address;
                                // It is expected that the device responses in its timeout
                                _timeoutTimer.Start(ResponseTimeout);
                                _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateQueryV3Poll(_display.Address));
                            }
                            else
                            {
                                // Response not expected
                                OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
                            }
                        }
                        catch (SenseNETProtocolException ex)
                        {
                            DebugTrace.WriteLine(DebugTrace.TraceType.Exception, this.ToString(), "HandleMessageReceived", "SenseNETProtocolException catched in Query response processing. Exception: " + ex.Message);
                            OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
                        }
                        break;
                    case ConnectionState.QueryingCluster:
                        // In this phase a reply that fails to decode or throws is only logged.
                        // Discovery still moves on to the next address below, so one bad device
                        // does not end the operation.
                        try
                        {
                            // Response processing
                            if (!CanProcessQueryV3Response(message))
                            {
                                DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleMessageReceived", "Some error has ocurred during the query decodification. Device address: " + _commandAddress);
                            }
                        }
                        catch (SenseNETProtocolException ex)
                        {
                            DebugTrace.WriteLine(DebugTrace.TraceType.Exception, this.ToString(), "HandleMessageReceived", "SenseNETProtocolException catched in Query response processing. Exception: " + ex.Message);
                        }

                        // The ms connection has been finished only one ultrasonic is searched
                        if (_display.Settings.DevInfo.DeviceType == DeviceType.MSUTTOMETER)
                        {
                            OnOperationFinished(MainState.Connecting);
                            break;
                        }

                        // If there are devices on cluster, continues with the next device
                        if (_clusterAddress.Count > 0)
                        {
                            _commandAddress = _clusterAddress[0];
                            _timeoutTimer.Start();
                            _commandState = CommandState.SendingCommand;
                            _connState = ConnectionState.QueryingCluster;
                            // It is expected that the device responses in its timeout
                            _timeoutTimer.Start(ResponseTimeout);
                            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateQueryV3Poll(_commandAddress));
                            _clusterAddress.RemoveAt(0);
                        }
                        else
                        {
                            OnOperationFinished(MainState.Connecting);
                        }
                        break;
                }
            }
        }
        #endregion

        #region Private methods

        private bool CanProcessPasswordResponse(byte[] message, ref bool isCorrectPassword)
        {
            // The reply must be well formed and be a programmable-function response from the
            // display's address. Anything else returns false, and the caller treats it as
            // unexpected.
            if (SenseNETProtocol.IsValidMsg(message) && SenseNETProtocol.IsExpectedMsg(Command.MULTISENSE_PROGRAMMABLE_FUNCTION_GET, _display.Address, message))
            {
                // Only the DISPLAY_PASSWORDS block is decoded, using the display's device type,
                // and the result is cast to MultisenseDisplaySettings before conversion.
                DeviceMultisensePasswords password = SenseNETProtocolToModelConverter.ConvertMultisensePasswords((MultisenseDisplaySettings)SenseNETMessageDecoding.DecodeMultisenseGetProgrammableFunctionsResponse(message, ProgrammableParameters.DISPLAY_PASSWORDS, _display.Settings.DevInfo.DeviceType));

                int passwordToCompare = 0;
                if (_password == null)
                {
                    isCorrectPassword = false;
                }
                else
                {
                    passwordToCompare = (int)_password;
                    // ToString("D4") pads to at least four digits, so a password of 42 is compared
                    // as "0042" and matches only an AccessCode4 of "0042".
                    if (string.Compare(password.AccessCode4, passwordToCompare.ToString("D4")) == 0)
                    {
                        isCorrectPassword = true;
                    }
                    else
                    {
                        isCorrectPassword = false;
                    }
                }
                // True means the reply was recognised, whether or not the code matched; the match
                // itself goes back through isCorrectPassword.
                return true;
            }
            return false;
        }

        private bool CanProcessClusterMapResponse(byte[] message)
        {
            if (SenseNETProtocol.IsValidMsg(message) && SenseNETProtocol.IsExpectedMsg(Command.READ_NETWORK_MAPS, _display.Address, message))
            {
                bool clusterReportedOnline = false;
                // The maps response is decoded and converted into a bus setup whose ClusterDevices
                // bytes give the bitmap read below.
                DeviceBusSetupMultisense busSetup = SenseNETProtocolToModelConverter.ConvertMultisenseNetworkMaps(SenseNETMessageDecoding.DecodeReadNetworkMapsResponse(message, ref clusterReportedOnline));

                // Replaces the whole queue, so a second map reply would restart the list of
                // addresses to query.
                _clusterAddress = CalculateClusterAddress(busSetup);

                return true;
            }
            return false;
        }

        private bool CanProcessQueryV3Response(byte[] message)
        {
            // The sender is checked against _commandAddress, the address polled last, so a reply
            // from any other device is not accepted.
            if (SenseNETProtocol.IsValidMsg(message) && SenseNETProtocol.IsExpectedMsg(Command.QUERY_V3, _commandAddress, message))
            {
                // La consulta ha sido correcta
                Device device = null;
                // A device built from the decoded reply is created at the polled address and added
                // to the repository.
                device = SenseNETProtocolToModelConverter.CreateNewMSDevice(SenseNETMessageDecoding.DecodeQueryV3Response(message), _commandAddress);
                _repository.AddDevice(device);
                if (_commandAddress == _display.Address)
                {
                    // This holds only for the display's own reply. Later checks on _display then
                    // read the freshly queried device info, including the protocol version used
                    // next.
                    _display = device as MultisenseDisplay;
                    //Update protocol version settings of core        
                    SenseNETProtocol.SetSenseNETProtocolVersion(((DeviceInfoMultisense)_display.Settings.DevInfo).SNProtocolVersion);
                }
                return true;
            }

            // Error en la decodificación de la respuesta
            return false;
        }

        /// <summary>
        /// Bit b of byte j stands for address 8*j + b. For address 10, j is 1 and bitIndex is 2, so
        /// bit 2 of ClusterDevices[1] is tested. A ClusterDevices[0] of 0x06 yields addresses 1 and
        /// 2, and bit 0 of byte 0, address 0, is never tested.
        /// </summary>
        private List<byte> CalculateClusterAddress(DeviceBusSetupMultisense busSetup)
        {
            List<byte> addressList = new List<byte>();

            for (int i = 1; i <= MaxAddress; i++)
            {
                int j = i / 8;
                byte map = (byte)(busSetup.ClusterDevices[j] & 0xFF);
                int bitIndex = i - 8 * j;
                if (((map >> bitIndex) & 1) == 1)
                {
                    addressList.Add((byte)i);
                }
            }
            return addressList;
        }

        #endregion
    }
}
