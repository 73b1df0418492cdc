/*
 * Compares old and new Telrovex settings in SenseNET form and adjusts the list of changed
 * functions for the device type and the saveAll flag before sending it. Start performs the
 * comparison and the send; HandleMessageSent, HandleTimeoutExpired and HandleMessageReceived then
 * step through the rest. The put counts as done once it is sent, and no reply to it is awaited.
 * Only a timeout before a send completes, or a protocol exception while handling a reply, is
 * reported as an error; a NACK or a missing query reply ends the operation without one.
 */
using System.Collections.Generic;
using System.Linq;
using PCInterfaceProtocol;
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Exceptions;
using RemoteModel.Helpers;
using RemoteModel.Model;
using SenseNET;
using DebugTrace = RemoteModel.Helpers.DebugTrace;
using DeviceSettings = RemoteModel.Model.DeviceSettings;
using Command = SenseNET.Command;

namespace RemoteModel.Core
{
    /// <summary>
    /// Writes changed Telrovex settings in a single put-function poll, then re-reads device
    /// information with a QueryV2 poll if any device-info parameter changed.
    /// </summary>
    public class WriteTelrovexSettingsOperation : BaseOperation
    {
        /// <summary>
        /// Used in place of the device address when saveAll is set, so that put is addressed to 0.
        /// </summary>
        private const int AllParameters = 0;

        private DeviceSettings _newSettings;
        private DeviceSettings _oldSettings;
        private SenseNET.DeviceSettings _newSenseNETSettings;
        private SenseNET.DeviceSettings _oldSenseNETSettings;
        /// <summary>
        /// Nullable but always assigned from a bool in the constructor, so .Value in Start always
        /// has a value.
        /// </summary>
        private bool? _saveAll;
        /// <summary>
        /// Set in Start when any changed function lies in the PO2MaxErr..Configured range; after
        /// the put is sent it decides whether a QueryV2 follows.
        /// </summary>
        private bool _devTextChanges; // Need read DevInfo from device
        private TelrovexSettingsState _settingsState;

        public WriteTelrovexSettingsOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, Device device, DeviceSettings newSettings, DeviceSettings oldSettings, bool saveAll)
        {
            Operation = MainState.WritingSettings;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _repository = repository;
            _newSettings = newSettings;
            _oldSettings = oldSettings;
            _commandState = CommandState.SendingCommand;
            _settingsState = TelrovexSettingsState.WritingSettings;
            _commandDevice = device;
            _devTextChanges = false;
            _saveAll = saveAll;
        }

        public override void Start()
        {
            // The timer covers the put until it is reported sent; if it expires first, the
            // operation ends with a TimeoutRemoteModelException.
            _timeoutTimer.Start(ResponseTimeout);
            _oldSenseNETSettings = ModelToSenseNETProtocolConverter.ConvertTelrovexSettings(_oldSettings);
            _newSenseNETSettings = ModelToSenseNETProtocolConverter.ConvertTelrovexSettings(_newSettings);

            List<FuncID> funcList = new List<FuncID>();

            if (SenseNETProtocol.AreSettingChanges(_newSenseNETSettings, _oldSenseNETSettings, funcList))
            {
                _commandState = CommandState.SendingCommand;
                _settingsState = TelrovexSettingsState.WritingSettings;

                foreach (FuncID function in funcList)
                {
                    // Compares the enum's integer values, so every FuncID numbered from PO2MaxErr
                    // to Configured inclusive counts as a device-info change.
                    if ((int)function >= (int)FuncID.PO2MaxErr && (int)function <= (int)FuncID.Configured)
                    {
                        _devTextChanges = true;
                    }
                }
                if (_commandDevice.Settings.DevInfo.DeviceType == DeviceType.AIR)
                {
                    // On AIR devices a Temperature change is written as TempComp instead: the
                    // first Temperature entry is removed and TempComp is appended at the end of
                    // the list.
                    IEnumerable<FuncID> items = funcList.Where(x => x == FuncID.Temperature);
                    if ( (items != null) && (items.Count() > 0))
                    {
                        funcList.Remove(items.FirstOrDefault());
                        funcList.Add(FuncID.TempComp);
                    }
                }
                // With saveAll, the device-info functions are dropped and the put goes to
                // AllParameters instead of the device address. If nothing else is left, e.g. only
                // Configured changed, the operation ends without sending. Otherwise
                // _devTextChanges stays true, so a QueryV2 still follows the put.
                if (_saveAll.Value)
                {
                    if (_devTextChanges)
                    {
                        // ToList takes a copy so the removals do not modify the sequence being
                        // enumerated.
                        foreach (FuncID function in funcList.Where(x => (int)x >= (int)FuncID.PO2MaxErr && (int)x <= (int)FuncID.Configured).ToList())
                        {
                            funcList.Remove(function);
                        }
                        if (funcList.Count == 0)
                        {
                            OnOperationFinished(Operation);
                            return;
                        }
                    }
                    _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateTelrovexPutFunctionPoll((byte)AllParameters, _newSenseNETSettings, funcList));
                }
                else
                {
                    _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateTelrovexPutFunctionPoll(_commandDevice.Address, _newSenseNETSettings, funcList));
                }
            }
            else
            {
                // No differences: the operation finishes without sending anything.
                OnOperationFinished(Operation);
            }
        }

        /// <summary>
        /// The put's send completing moves straight on to the query or to finishing; the query's
        /// send completing starts the wait for its reply.
        /// </summary>
        public override void HandleMessageSent(byte[] message)
        {
            if (_commandState == CommandState.SendingCommand)
            {
                _timeoutTimer.Stop();
                switch (_settingsState)
                {
                    case TelrovexSettingsState.WritingSettings:
                        if (_devTextChanges)
                        {
                            _commandState = CommandState.SendingCommand;
                            _settingsState = TelrovexSettingsState.Querying;
                            _timeoutTimer.Start(ResponseTimeout);
                            // A fixed 200 ms blocking pause before the query poll is sent.
                            System.Threading.Thread.Sleep(200);
                            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateQueryV2Poll(_commandDevice.Address));
                        }
                        else
                        {
                            _commandState = CommandState.Idle;
                            _settingsState = TelrovexSettingsState.Idle;
                            OnOperationFinished(Operation);
                        }
                        
                        break;
                    case TelrovexSettingsState.Querying:
                        _commandState = CommandState.WaitingForResponse;
                        _timeoutTimer.Stop();
                        // The query reply is given Timeouts.ReadQueryResponse rather than
                        // ResponseTimeout.
                        _timeoutTimer.Start(Timeouts.ReadQueryResponse);
                        break;
                }
            }
            else
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageSent", "Unexpected message sent in write telrovex settings operation.");
            }
        }

        /// <summary>
        /// SendingCommand means a poll never finished sending and ends with a timeout error;
        /// WaitingForResponse means the query reply did not arrive, which ends the operation
        /// without an error.
        /// </summary>
        public override void HandleTimeoutExpired()
        {
            switch (_commandState)
            {
                case CommandState.SendingCommand:
                    _commandState = CommandState.Idle;
                    OnOperationFinished(Operation, new TimeoutRemoteModelException());
                    break;
                case CommandState.WaitingForResponse:
                    _commandState = CommandState.Idle;
                    OnOperationFinished(Operation);
                    break;
                default:
                    DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleTimeoutExpired", "Unexpected timeout in write telrovex settings operation.");
                    break;
            }
        }

        /// <summary>
        /// A NACK ends the operation without an error; only replies in the Querying step are
        /// processed, and any other reply is ignored.
        /// </summary>
        public override void HandleMessageReceived(byte[] message, NACKErrorCode? nack)
        {
            try
            {
                if (nack.HasValue)
                {
                    OnOperationFinished(Operation);
                }
                else
                {
                    switch (_settingsState)
                    {
                        case TelrovexSettingsState.Querying:
                            try
                            {
                                if (!CanProcessQueryResponse(message))
                                {
                                    DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageReceived", "Some error has ocurred during the query decodification. Device address: " + _commandDevice.Address);
                                }
                            }
                            catch (SenseNETProtocolException e)
                            {
                                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, ToString(), "HandleMessageReceived", "SenseNETProtocolException catched in Query response processing. Exception: " + e.Message);
                            }
                            // The operation finishes whether or not the query reply could be
                            // decoded; decoding problems are only logged.
                            OnOperationFinished(Operation);
                            break;
                    }
                }
            }
            catch (SenseNETProtocolException e)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, ToString(), "HandleMessageReceived", "SenseNETProtocolException catched in write telrovex query response in settings processing. Exception: " + e.Message);
                OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
            }

        }

        /// <summary>
        /// Accepts a valid QueryV2 reply. When the device address is 0 only the message type is
        /// checked; otherwise it must be the expected reply from that address.
        /// </summary>
        private bool CanProcessQueryResponse(byte[] message)
        {
            bool isMultisense = false;
            if (SenseNETProtocol.IsValidMsg(message))
            {
                if ((_commandDevice.Address == 0 && SenseNETDecodingTools.DecodeMessageType(message) == Command.QueryV2) || SenseNETProtocol.IsExpectedMsg(Command.QueryV2, _commandDevice.Address, message))
                {
                    Device tmpDevice = null;
                    tmpDevice = SenseNETProtocolToModelConverter.CreateNewDevice(SenseNETMessageDecoding.DecodeQueryResponse(message), _commandDevice.Address, out isMultisense);
                    // For a Multisense reply no device is built: the repository DevInfo is left
                    // unchanged, but the method still returns true.
                    if (!isMultisense)
                    {
                        _repository.GetDevice(_commandDevice.Address).Settings.DevInfo = tmpDevice.Settings.DevInfo;
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
