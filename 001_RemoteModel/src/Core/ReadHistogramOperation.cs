/*
 * Runs a multi-step request and reply exchange with one detector, moving a private HistogramState
 * forward on each received message and using one timeout timer for every step. Start sends the
 * first poll. HandleMessageSent, HandleMessageReceived and HandleTimeoutExpired then respond to
 * finished sends, incoming replies and timer expiry. The histogram is built in _histogram over the
 * steps. The CanProcess helpers check each reply, merge it in through the model converter, and
 * give the result to the repository's device at the last step. Every helper checks the reply
 * against the command device's address.
 */
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Exceptions;
using RemoteModel.Helpers;
using RemoteModel.Model;
using SenseNET;
using System.Threading;
using DetectorSettings = RemoteModel.Model.DetectorSettings;
using DeviceMiscellaneousTelrovex = RemoteModel.Model.DeviceMiscellaneousTelrovex;
using DeviceMiscellaneousTelrovexNano = RemoteModel.Model.DeviceMiscellaneousTelrovexNano;
using DeviceSettings = RemoteModel.Model.DeviceSettings;
using MultisenseDetectorSettings = SenseNET.MultisenseDetectorSettings;
using TelrovexDetectorSettings = SenseNET.TelrovexDetectorSettings;

namespace RemoteModel.Core
{
    /// <summary>
    /// Reads a detector's histogram in steps. A histogram poll comes first. An Telrovex device then
    /// gets one get-function poll for sensor calibration and config. A Multisense device gets a
    /// status poll and then an alarm-thresholds poll. The operation always ends through
    /// OnOperationFinished, with null on success or an exception on failure.
    /// </summary>
    public class ReadHistogramOperation : BaseOperation
    {
        /// <summary>
        /// Current step of the exchange. Every finish sets Idle, so a later reply or timeout falls
        /// to the default branches and is only traced.
        /// </summary>
        private HistogramState _histogramState;
        /// <summary>
        /// Histogram being built. The histogram reply creates it, and the later replies fill it in
        /// by ref. It is set to null once stored on the repository's device, or after a timeout.
        /// </summary>
        private Histogram _histogram;

        /// <summary>
        /// Set while a received message is being handled. For an Telrovex device, any message that
        /// arrives while it is set is dropped.
        /// </summary>
        private bool _blocking;

        /// <summary>
        /// Only records the collaborators and the starting states. Nothing is sent until Start is
        /// called.
        /// </summary>
        public ReadHistogramOperation(IDeviceRepository repository, IComManager comManager,
            ITimer timeoutTimer, Device device)
        {
            Operation = MainState.ReadingHistogram;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _repository = repository;
            _histogramState = HistogramState.WaitingHistogram;
            _commandState = CommandState.SendingCommand;

            _commandDevice = device;
        }

        public override void Start()
        {
            // These 5000 ms only cover the send itself, and HandleMessageSent replaces them with
            // the response wait. The poll's last argument is true only when the device is a
            // MultisenseDetector.
            _timeoutTimer.Start(5000);
            _comManager.SendSenseNETMessage(
                SenseNETMessageEncoding.CreateHistogramPoll(_commandDevice.Address, (_commandDevice as MultisenseDetector) != null));
        }

        public override void HandleMessageSent(byte[] message)
        {
            // The later polls also set SendingCommand before sending, so they come through here
            // too. Whichever Start call runs last sets their wait: this histogram response wait,
            // or the 5000 ms or ResponseTimeout started after the send in HandleMessageReceived.
            if (_commandState == CommandState.SendingCommand)
            {
                // The response wait is 5 s for Telrovex and 25 s for other devices. This only
                // applies after a send made in SendingCommand state.
                _commandState = CommandState.WaitingForResponse;
                _timeoutTimer.Stop();
                if ((_commandDevice as TelrovexDetector) != null)
                    _timeoutTimer.Start(Timeouts.ReadTelrovexHistogramResponse);
                else
                    _timeoutTimer.Start(Timeouts.ReadHistogramResponse);
            }
            else
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleMessageSent", "Unexpected message sent in histogram operation.");
        }

        public override void HandleTimeoutExpired()
        {
            // Only the three waiting states end the operation with TimeoutRemoteModelException.
            // Once Idle, an expiry only writes a trace.
            switch (_histogramState)
            {
                case HistogramState.WaitingHistogram:
                // A timeout in any waiting state ends the operation and discards the partly
                // filled histogram.
                case HistogramState.WaitingStatus:
                case HistogramState.WaitingStatus2:
                    _commandState = CommandState.Idle;
                    _histogramState = HistogramState.Idle;
                    _histogram = null;
                    base.OnOperationFinished(Operation, new TimeoutRemoteModelException());
                    break;
                default:
                    DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleTimeoutExpired", "Unexpected timeout in read histogram operation.");
                    break;
            }
        }

        public override void HandleMessageReceived(byte[] message, PCInterfaceProtocol.NACKErrorCode? nack)
        {
            // Only Telrovex messages are dropped while blocking. A Multisense message that arrives
            // then is processed as usual.
            if (_blocking && (_commandDevice as TelrovexDetector) != null)
                return;
            // Each early return below clears the flag itself. The normal path and the
            // SenseNETProtocolException path clear it at the end of the method.
            _blocking = true;
            try
            {
                switch (_histogramState)
                {
                    case HistogramState.WaitingHistogram:
                        // For Telrovex, a message from another address or of another type is not
                        // an error. It is skipped, and each one gives another 2 s to wait for the
                        // right message.
                        if (_commandDevice as TelrovexDetector != null)
                        {
                            if (SenseNETDecodingTools.GetDeviceAddress(message) != _commandDevice.Address 
                                || SenseNETDecodingTools.DecodeMessageType(message) !=  SenseNET.Command.SN_DETECTOR_HISTOGRAM_RESPONSE)
                            {
                                _blocking = false;
                                _timeoutTimer.Start(2000);
                                return;
                            }
                        }

                        // Any other failed validation ends the operation. For non-Telrovex
                        // devices, no message is skipped.
                        if (!CanProcessHistogramResponse(message))
                        {
                            _histogramState = HistogramState.Idle;
                            base.OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
                            _blocking = false;
                            return;
                        }
                        // This blocks the calling thread for 500 ms. _blocking is still set, so
                        // Telrovex messages arriving during the pause are dropped.
                        if ((_commandDevice as TelrovexDetector) != null)
                            Thread.Sleep(500);
                        // For example, a good Telrovex histogram reply moves to WaitingStatus and
                        // sends one get-function poll for sensor calibration and config with a
                        // 5000 ms timer. A Multisense reply sends a status poll with
                        // ResponseTimeout. A device of neither type still moves to WaitingStatus
                        // but gets no poll and no new timer.
                        _histogramState = HistogramState.WaitingStatus;
                        _commandState = CommandState.SendingCommand;
                        if ((_commandDevice as TelrovexDetector) != null)
                        {
                            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateTelrovexGetFunctionPoll(_commandDevice.Address,
                                FuncID.SN_TELROVEX_FUNC_ID_GET_SENSOR_CALIB, FuncID.SN_TELROVEX_FUNC_ID_GET_CONFIG));
                            _timeoutTimer.Start(5000);
                        }
                        else if (_commandDevice as MultisenseDetector != null)
                        {
                            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateStatusPoll(_commandDevice.Address));
                            _timeoutTimer.Start(ResponseTimeout);
                        }
                        break;
                    case HistogramState.WaitingStatus:
                        if (_commandDevice as TelrovexDetector != null)
                        {
                            if (SenseNETDecodingTools.GetDeviceAddress(message) != _commandDevice.Address
                                || SenseNETDecodingTools.DecodeMessageType(message) != SenseNET.Command.SN_DETECTOR_GET_FUNCTION_RESPONSE)
                            {
                                _blocking = false;
                                _timeoutTimer.Start(2000);
                                return;
                            }
                            
                            if (!CanProcessHistogramGetFunctionResponse(message))
                            {
                                _histogramState = HistogramState.Idle;
                                base.OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
                                _blocking = false;
                                return;
                            }
                            // Telrovex finishes after two steps. Multisense needs the
                            // WaitingStatus2 step as well.
                            _commandState = CommandState.Idle;
                            _histogramState = HistogramState.Idle;
                            base.OnOperationFinished(Operation, null);
                        }
                        else if (_commandDevice as MultisenseDetector != null)
                        {
                            // Multisense status replies are not first filtered by address or type,
                            // so any mismatch fails the operation at once.
                            if (!CanProcessHistogramStatusResponse(message))
                            {
                                _histogramState = HistogramState.Idle;
                                base.OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
                                _blocking = false;
                                return;
                            }
                            // Alarm thresholds are the only programmable parameter asked for, and
                            // their reply is the last step.
                            _histogramState = HistogramState.WaitingStatus2;
                            _commandState = CommandState.SendingCommand;
                            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateMultisenseProgrammableFunctionPoll(_commandDevice.Address, ProgrammableParameters.SN_ALARM_THRESHOLDS));
                            _timeoutTimer.Start(ResponseTimeout);
                        }                        
                        break;
                    case HistogramState.WaitingStatus2:
                        // Only Multisense devices reach this step.
                        if (!CanProcessHistogramProgrammableFunctionResponse(message))
                        {
                            _histogramState = HistogramState.Idle;
                            base.OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
                            _blocking = false;
                            return;
                        }
                        _commandState = CommandState.Idle;
                        _histogramState = HistogramState.Idle;
                        base.OnOperationFinished(Operation, null);

                        break;
                    default:
                        DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleMessageReceived", "Unexpected Histogram Response.");
                        break;
                }
            }
            catch (SenseNET.SenseNETProtocolException snpEx)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, this.ToString(), "HandleMessageReceived",
                    "SenseNETProtocolException catched in histogram response processing. Exception: " + snpEx.Message);
                _histogramState = HistogramState.Idle;
                base.OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
            }
            _blocking = false;
        }

        /// <summary>
        /// Checks that the message is valid and is a histogram response from the command device's
        /// address. It then decodes the message and replaces _histogram with a new model histogram.
        /// The decoder flag is true only for device type SN_DEVICE_TYPE_U3.
        /// </summary>
        private bool CanProcessHistogramResponse(byte[] message)
        {
            if (SenseNETProtocol.IsValidMsg(message) &&
                SenseNETProtocol.IsExpectedMsg(SenseNET.Command.SN_DETECTOR_HISTOGRAM_RESPONSE, _commandDevice.Address, message))
            {
                var snDeviceHistogram = SenseNETMessageDecoding.DecodeHistogramResponse(message, _commandDevice.Settings.DevInfo.DeviceType == DeviceType.SN_DEVICE_TYPE_U3);
                _histogram = SenseNETProtocolToModelConverter.ConvertHistogram(snDeviceHistogram);     

                return true;
            }
            return false;
        }
        /// <summary>
        /// Decodes Telrovex settings from a get-function reply, and a null decode returns false.
        /// The settings are merged into _histogram and also converted to full model device settings
        /// for the device's type.
        /// </summary>
        private bool CanProcessHistogramGetFunctionResponse(byte[] message)
        {
            if (SenseNETProtocol.IsValidMsg(message) &&
                SenseNETProtocol.IsExpectedMsg(SenseNET.Command.SN_DETECTOR_GET_FUNCTION_RESPONSE, _commandDevice.Address, message))
            {
                var telrovexSettings = (TelrovexDetectorSettings)SenseNETMessageDecoding.DecodeTelrovexGetFunctionResponse(message, true);
                if (telrovexSettings == null)
                    return false;

                SenseNETProtocolToModelConverter.ConvertHistogramTelrovexSettings(telrovexSettings, ref _histogram);
                DeviceSettings modelDevSettings = SenseNETProtocolToModelConverter.ConvertTelrovexSettings(telrovexSettings, _commandDevice.Settings.DevInfo.DeviceType);

                // When the device is in the repository, its histogram and its settings are both
                // replaced and _histogram is cleared. When it is not, true is still returned with
                // nothing stored, so the operation reports success.
                if (_repository.GetDevice(_commandDevice.Address) != null)
                {
                    // FilterStatus comes from SeparatorCondition. The Nano type is checked first,
                    // and any other miscellaneous settings are treated as Telrovex.
                    double separatorCondition = 0;
                    DeviceMiscellaneous miscellaneous = (modelDevSettings as DetectorSettings).DevMiscellaneous;
                    if ((miscellaneous as DeviceMiscellaneousTelrovexNano) != null)
                        separatorCondition = (miscellaneous as DeviceMiscellaneousTelrovexNano).SeparatorCondition;
                    else
                        separatorCondition = (miscellaneous as DeviceMiscellaneousTelrovex).SeparatorCondition;
                    _histogram.FilterStatus = separatorCondition;
                    (_repository.GetDevice(_commandDevice.Address) as Detector).DevHistogram = _histogram;
                    _repository.GetDevice(_commandDevice.Address).Settings = modelDevSettings;
                    _histogram = null;
                    return true;
                }

                return true;
            }

            return false;
        }
        /// <summary>
        /// Needs a valid status response from the command device. Its first byte must also be one
        /// of five U2 or U3 status type IDs. Any other status type returns false and ends the
        /// operation with an error.
        /// </summary>
        private bool CanProcessHistogramStatusResponse(byte[] message)
        {
            if (SenseNETProtocol.IsValidMsg(message) &&
                SenseNETProtocol.IsExpectedMsg(SenseNET.Command.SN_DETECTOR_STATUS_RESPONSE, _commandDevice.Address, message))
            {
                if ((message[0] == ((byte)SenseNET.TypeID.SN_STATUS_RESPONSE_U2)) || (message[0] == (byte)SenseNET.TypeID.SN_STATUS_RESPONSE_U3) || (message[0] == (byte)SenseNET.TypeID.SN_STATUS_RESPONSE_U3_CO_VERSION) || (message[0] == (byte)SenseNET.TypeID.SN_STATUS_RESPONSE_U2_VERSION) || (message[0] == (byte)SenseNET.TypeID.SN_STATUS_RESPONSE_U2_CO_VERSION))
                {
                    var snDeviceStatus = SenseNETMessageDecoding.DecodeStatusResponse(message);
                    SenseNETProtocolToModelConverter.ConvertHistogramStatus(snDeviceStatus, ref _histogram);

                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Expects a valid get-function response from the command device. It decodes the alarm
        /// thresholds for the device type and merges them into _histogram. Without a repository
        /// entry it returns true without storing the histogram.
        /// </summary>
        private bool CanProcessHistogramProgrammableFunctionResponse(byte[] message)
        {
            if (SenseNETProtocol.IsValidMsg(message) &&
                SenseNETProtocol.IsExpectedMsg(SenseNET.Command.SN_DETECTOR_GET_FUNCTION_RESPONSE, _commandDevice.Address, message))
            {
                var multisenseSettings = (MultisenseDetectorSettings)SenseNETMessageDecoding.DecodeMultisenseGetProgrammableFunctionsResponse(message,
                    ProgrammableParameters.SN_ALARM_THRESHOLDS, _commandDevice.Settings.DevInfo.DeviceType);

                SenseNETProtocolToModelConverter.ConvertHistogramMultisenseSettings(multisenseSettings, ref _histogram);

                if (_repository.GetDevice(_commandDevice.Address) != null)
                {
                    (_repository.GetDevice(_commandDevice.Address) as Detector).DevHistogram = _histogram;
                    _histogram = null;
                    return true;
                }

                return true;
            }

            return false;
        }
    }
}
