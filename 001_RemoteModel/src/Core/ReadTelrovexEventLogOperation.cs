/*
 * Reads a device's event log with one poll, decodes the reply and stores it as the DeviceEventLog
 * of the repository's device at that address. Start sends the poll, HandleMessageSent re-arms the
 * event-log timeout, and HandleMessageReceived either finishes or polls again, giving up after the
 * third failed reply. The NACK argument is not examined, so a NACK reply goes through the same
 * validity checks as any other message.
 */
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Exceptions;
using RemoteModel.Helpers;
using RemoteModel.Model;
using SenseNET;
using System;

namespace RemoteModel.Core
{
    public class ReadTelrovexEventLogOperation : BaseOperation
    {
        #region Class members

        /// <summary>
        /// Set while a reply is being handled. Replies arriving in the meantime are dropped for
        /// every device type, not only Telrovex detectors.
        /// </summary>
        private bool _blocking = false;
        /// <summary>
        /// Counts failed replies in this run; Start resets it, and the third failure ends the
        /// operation.
        /// </summary>
        private int _counter = 0;

        #endregion

        public ReadTelrovexEventLogOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, Device device)
        {
            Operation = MainState.ReadingEventLog;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _repository = repository;
            _commandState = CommandState.SendingCommand;
            UserRequest = AsyncUserRequest.None;
            _commandDevice = device;
        }

        public override void Start()
        {
            _counter = 0;
            _commandState = CommandState.SendingCommand;
            _timeoutTimer.Start(Timeouts.ReadEventLogResponse);
            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateTelrovexEventLogPoll(_commandDevice.Address, null));
        }

        public override void HandleMessageSent(byte[] message)
        {
            // Every send report re-arms the event-log timeout, whatever state the operation is in.
            _commandState = CommandState.WaitingForResponse;
            _timeoutTimer.Stop();
            _timeoutTimer.Start(Timeouts.ReadEventLogResponse);
        }

        public override void HandleTimeoutExpired()
        {
            if (_commandState == CommandState.SendingCommand || _commandState == CommandState.WaitingForResponse)
            {
                _commandState = CommandState.Idle;
                OnOperationFinished(Operation, new TimeoutRemoteModelException());
            }
            else
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleTimeoutExpired", "Unexpected timeout in read telrovex eventLog operation.");
        }

        public override void HandleMessageReceived(byte[] message, PCInterfaceProtocol.NACKErrorCode? nack)
        {
            if (_blocking)
                return; //ignore stratos/stamp messages!!
            _blocking = true;
            try
            {

                // Example: failed replies raise _counter to 1, then 2, and each sends a fresh poll
                // with the same timeout; the third failure reports
                // ResponseProcessingRemoteModelException.
                if (!CanProcessGetEventLogResponse(message))
                {
                    _counter++;
                    if (_counter < 3)
                    {
                        _commandState = CommandState.SendingCommand;
                        _blocking = false;
                        _timeoutTimer.Start(Timeouts.ReadEventLogResponse);
                        _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateTelrovexEventLogPoll(_commandDevice.Address, null));
                        return;
                    }
                    OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
                }
                else
                {
                    OnOperationFinished(Operation, null);
                }
            }
            catch (SenseNETProtocolException ex)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, ToString(), "HandleMessageReceived", "SenseNETProtocolException catched in Telrovex TelrovexEventLog response processing. Exception: " + ex.Message);
                OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
            }
            _commandState = CommandState.Idle;
            _blocking = false;
        }

        private bool CanProcessGetEventLogResponse(byte[] message)
        {
            if (SenseNETProtocol.IsValidMsg(message))
            {
                // With device address 0, any ReqEventLog reply is accepted whatever its address;
                // otherwise it must match the polled address.
                if ((_commandDevice.Address == 0 && SenseNETDecodingTools.DecodeMessageType(message) == Command.ReqEventLog)//special case of stratos
                || SenseNETProtocol.IsExpectedMsg(Command.ReqEventLog, _commandDevice.Address, message))
                {
                    int entries;
                    SenseNET.EventLog response = SenseNETMessageDecoding.DecodeTelrovexEventLogResponse(message, out entries);
                    // A null decode, or no repository device at this address, returns false and so
                    // counts toward the three failures.
                    if (response == null)
                        return false;
                    RemoteModel.Model.EventLog eventlog = SenseNETProtocolToModelConverter.ConvertTelrovexEventLog(response);
                    if (_repository.GetDevice(_commandDevice.Address) != null)
                    {
                        _repository.GetDevice(_commandDevice.Address).DeviceEventLog = eventlog;
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
