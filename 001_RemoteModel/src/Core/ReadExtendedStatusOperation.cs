/*
 * Drives one status read through three events. Start arms the response timer and sends the poll
 * chosen by device type. HandleMessageSent switches to the read-status timeout and starts waiting.
 * HandleMessageReceived decodes the reply into the repository's device and raises
 * OperationFinished. For Telrovex devices, frames that are not a matching short response are
 * ignored and the wait continues. For other devices, only short frames are skipped, and any other
 * unreadable frame ends the operation. A NACK, a decoder exception or a timer expiry ends the
 * operation with a matching exception.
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
    using Command = SenseNET.Command;

    /// <summary>
    /// Reads the status of one device. Telrovex command modules and detectors answer a short poll;
    /// other devices answer a GetStatusFlags poll. The result goes to the repository's copy of the
    /// device.
    /// </summary>
    public class ReadExtendedStatusOperation : BaseOperation
    {
        #region Constructors

        public ReadExtendedStatusOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, Device device)
        {
            Operation = MainState.ReadingStatus;
            this._comManager = comManager;
            this._timeoutTimer = timeoutTimer;
            this._repository = repository;
            this._commandState = CommandState.SendingCommand;
            this._commandDevice = device;
        }

        #endregion

        public override void Start()
        {
            // ResponseTimeout covers only the send; HandleMessageSent replaces it with the reply
            // timeout.
            _timeoutTimer.Start(ResponseTimeout);
            // The same type test is repeated in HandleMessageReceived, and both must agree, or a
            // reply would be checked against the wrong poll.
            if (_commandDevice is TelrovexCommandModule || _commandDevice is TelrovexDetector)
            {
                this._comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateShortPoll(_commandDevice.Address));
            }
            else
            {
                this._comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateGetStatusFlagsPoll(_commandDevice.Address));
            }
        }

        public override void HandleMessageSent(byte[] message)
        {
            if (this._commandState == CommandState.SendingCommand)
            {
                // Switching to WaitingForResponse before restarting the timer means any expiry
                // from here on is treated as a missing reply.
                this._commandState = CommandState.WaitingForResponse;
                this._timeoutTimer.Stop();
                this._timeoutTimer.Start(Timeouts.ReadStatusResponse);
            }
            else
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleMessageSent", "Unexpected message sent in status operation.");
            }
        }

        public override void HandleTimeoutExpired()
        {
            // Both active states end with a timeout; once Idle, a stray expiry is only traced.
            switch (this._commandState)
            {
                case CommandState.SendingCommand:
                case CommandState.WaitingForResponse:
                    this._commandState = CommandState.Idle;
                    this.OnOperationFinished(this.Operation, new TimeoutRemoteModelException());
                    break;
                default:
                    DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleTimeoutExpired", "Unexpected timeout in read status operation.");
                    break;
            }
        }

        public override void HandleMessageReceived(byte[] message, NACKErrorCode? nack)
        {
            try
            {
                // A NACK ends the operation in any state, and the transport's own timeout NACK
                // maps to the same exception as a local timer expiry.
                if (nack != null)
                {
                    this._commandState = CommandState.Idle;
                    switch (nack)
                    {
                        case NACKErrorCode.ConnectionPending:
                            this.OnOperationFinished(this.Operation, new ConnectingRemoteModelException(ConnectingRemoteModelException.ErrorType.SessionException, "The communication between the PC and the device can not be established."));
                            break;
                        case NACKErrorCode.ResponseTimeout:
                            this.OnOperationFinished(this.Operation, new TimeoutRemoteModelException());
                            break;
                        default:
                            this.OnOperationFinished(this.Operation, new ResponseProcessingRemoteModelException());
                            break;
                    }
                }
                else
                {
                    if (this._commandDevice is TelrovexCommandModule || this._commandDevice is TelrovexDetector)
                    {
                        // A frame that is not a valid short response from this device is ignored
                        // without touching the state or timer, so the wait continues until a match
                        // arrives or the timer expires.
                        if (!this.CanProcessShortResponse(message))
                        {
                            return;
                        }
                        this._commandState = CommandState.Idle;
                        this.OnOperationFinished(this.Operation);                        
                    }
                    else
                    {
                        // Core passes every message on in this state, so short frames that
                        // other devices send are skipped and the wait goes on.
                        if (SenseNETMessageDecoding.IsShortPollOrShortResponse(message))
                        {
                            return;
                        }

                        // Any frame that fails validation or does not answer GetStatusFlags from
                        // this address ends the operation with a processing error instead of
                        // waiting longer.
                        if (!this.CanProcessStatusResponse(message))
                        {
                            this._commandState = CommandState.Idle;
                            this.OnOperationFinished(this.Operation, new ResponseProcessingRemoteModelException());
                        }
                        else
                        {
                            this._commandState = CommandState.Idle;
                            this.OnOperationFinished(this.Operation);
                        }
                    }
                }
            }
            catch (SenseNETProtocolException e)
            {
                // Decoder exceptions become a processing failure, so the caller still receives one
                // OperationFinished.
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, this.ToString(), "HandleMessageReceived", "SenseNETProtocolException catched in status response processing. Exception: " + e.Message);
                this._commandState = CommandState.Idle;
                this.OnOperationFinished(this.Operation, new ResponseProcessingRemoteModelException());
            }
        }

        private bool CanProcessShortResponse(byte[] message)
        {             
            // All three checks must pass before decoding; the address check rejects valid short
            // frames that come from other devices.
            if (SenseNETProtocol.IsValidMsg(message) && SenseNETMessageDecoding.IsShortPollOrShortResponse(message) && SenseNETProtocol.IsExpectedAddress(_commandDevice.Address, message))
            {
                byte faults = 0;
                byte bargraph = 0;
                BasicStatusFlags basicStatus = BasicStatusFlags.None;
                SenseNETMessageDecoding.DecodeShortResponse(message, out basicStatus, out faults, out bargraph);

                DeviceExtendedStatus stat;
                // Telrovex devices also pass their fault byte to the converter; for any other type
                // the status is converted from the basic flags alone.
                if (this._commandDevice is TelrovexCommandModule || this._commandDevice is TelrovexDetector)
                {
                    stat = SenseNETProtocolToModelConverter.ConvertExtendedStatus(basicStatus, (FaultFlags)faults);
                    // The histogram output is updated only while no flow fault is reported. The
                    // bargraph divided by 2.55 maps 0 to 255 onto 0 to 100, so 51 gives 20 and
                    // 255 gives 100.
                    if (this._commandDevice is TelrovexDetector && !basicStatus.HasFlag(BasicStatusFlags.FlowFault))
                    {
                        (_commandDevice as TelrovexDetector).DevHistogram.DetectorOutput = bargraph / 2.55;
                    }
                }
                else
                {
                    stat = SenseNETProtocolToModelConverter.ConvertExtendedStatus(basicStatus);
                }
                // The status is stored on the device the repository returns for this address,
                // while the histogram above is written on _commandDevice.
                this._repository.GetDevice(this._commandDevice.Address).ExtendedStatus = stat;
                    
                return true;
            }

            return false;
        }

        private bool CanProcessStatusResponse(byte[] message)
        {
            if (SenseNETProtocol.IsValidMsg(message) && SenseNETProtocol.IsExpectedMsg(Command.GetStatusFlags, _commandDevice.Address, message))
            {
                // Decodes the GetStatusFlags payload, converts it to the model's status and stores
                // it on the repository's device for this address.
                var stat = SenseNETProtocolToModelConverter.ConvertExtendedStatus(SenseNETMessageDecoding.DecodeGetStatusFlagsResponse(message));
                this._repository.GetDevice(this._commandDevice.Address).ExtendedStatus = stat;
                return true;
            }
            return false;
        }
    }
}
