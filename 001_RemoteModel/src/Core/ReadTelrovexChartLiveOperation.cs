/*
 * Reads one live chart sample from a detector in two polls, a histogram poll followed by a
 * get-function poll for flow parameters, and appends the detector output, fire level and flow
 * rates as a new point on the device's chart. The constructor can seed an empty chart on the
 * device. Start sends the histogram poll, HandleMessageSent arms the reply timeout for whichever
 * poll is in flight, and HandleMessageReceived moves _chartLiveState from WaitingHistogram to
 * WaitingGetFunction and then to Idle. The histogram decoded in the first step waits in
 * _modelHistogram until the second reply supplies the settings needed to build the sample. A
 * timeout, a rejected reply or a protocol exception ends the operation through OnOperationFinished
 * with an exception, and a full pass ends it with null.
 */
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Exceptions;
using RemoteModel.Helpers;
using RemoteModel.Model;
using SenseNET;
using System;
using System.Collections.Generic;
using HSSD2ChartRecord = RemoteModel.Model.HSSD2ChartRecord;

namespace RemoteModel.Core
{
    public class ReadTelrovexChartLiveOperation : BaseOperation
    {
        /// <summary>
        /// Which of the two replies is expected next. It is set to Idle whenever the operation
        /// finishes, so a late timeout is only logged and a late reply falls to the default branch.
        /// </summary>
        private ChartLiveState _chartLiveState;
        /// <summary>
        /// Chart that receives the new sample. It is set in the constructor on a first sample and
        /// is re-read from the command device's Chart before each sample is added.
        /// </summary>
        private RemoteModel.Model.TelrovexChartRecord _chartRepository;
        /// <summary>
        /// Histogram from the first reply, held until the get-function reply arrives; AddNewSample
        /// reads its DetectorOutput and Fire1.
        /// </summary>
        private Histogram _modelHistogram;

        /// <summary>
        /// When isFirstSample is true, a new empty chart is put on the device. When it is false,
        /// the device keeps its existing Chart and the sample is appended to it.
        /// </summary>
        public ReadTelrovexChartLiveOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, Device device, bool isFirstSample)
        {
            Operation = MainState.ReadingChartLive;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _repository = repository;
            _chartLiveState = ChartLiveState.WaitingHistogram;
            _commandState = CommandState.SendingCommand;
            _commandDevice = device;

            if (isFirstSample)
            {

                // One timestamp list instance is passed to every chart line, so all lines of the
                // record share the same time axis instead of each holding its own list.
                List<DateTime> timeStamps = new List<DateTime>();
                // HSSD2 detectors get six lines, including four flow channels. Every other device
                // gets three lines with one flow channel, matching the two branches in
                // AddNewSample.
                if (_commandDevice is Hssd2Detector)
                {
                    // The HSSD2 record is held in the TelrovexChartRecord field and cast back to
                    // HSSD2ChartRecord in AddNewSample so that its six-value samples can be added.
                    _chartRepository = new HSSD2ChartRecord(new ChartLine(ChartLineType.DetectorLevel, new List<double>(), timeStamps), new ChartLine(ChartLineType.Fire1, new List<double>(), timeStamps),
                                                                            new ChartLine(ChartLineType.Flow1, new List<double>(), timeStamps), new ChartLine(ChartLineType.Flow2, new List<double>(), timeStamps),
                                                                            new ChartLine(ChartLineType.Flow3, new List<double>(), timeStamps), new ChartLine(ChartLineType.Flow4, new List<double>(), timeStamps));//empty line
                }
                else
                {
                    _chartRepository = new RemoteModel.Model.TelrovexChartRecord(new ChartLine(ChartLineType.DetectorLevel, new List<double>(), timeStamps), new ChartLine(ChartLineType.Fire1, new List<double>(), timeStamps),
                                                                new ChartLine(ChartLineType.Flow1, new List<double>(), timeStamps));//empty line
                }
                // The device is cast to TelrovexDetector here, so a first sample needs an
                // TelrovexDetector device or this throws InvalidCastException.
                _chartRepository.ClearChartSamples();
                ((TelrovexDetector)_commandDevice).Chart = _chartRepository;
            }

        }

        public override void Start()
        {
            // Start arms the generic ResponseTimeout until the poll is reported as sent;
            // HandleMessageSent then replaces it with the histogram reply timeout.
            _timeoutTimer.Start(ResponseTimeout);
            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateHistogramPoll(_commandDevice.Address, false));
        }

        public override void HandleMessageSent(byte[] message)
        {

            // Only the first send report after a poll is acted on. Further reports while waiting
            // are logged as errors and leave the timer running as it is.
            if (_commandState == CommandState.SendingCommand)
            {
                _commandState = CommandState.WaitingForResponse;
                _timeoutTimer.Stop();
                // The timer restarts with a timeout matched to the poll just sent: the histogram
                // reply timeout in the first step, and the configuration reply timeout for the
                // get-function poll.
                if (_chartLiveState == ChartLiveState.WaitingHistogram)
                    _timeoutTimer.Start(Timeouts.ReadHistogramResponse);
                else
                    _timeoutTimer.Start(Timeouts.ReadConfigurationResponse);
                return;
            }
            DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageSent", "Unexpected message sent in Chart Live operation.");
        }

        public override void HandleTimeoutExpired()
        {
            // Both waiting states end the operation with TimeoutRemoteModelException. In Idle the
            // operation has already finished, so a late timeout is only logged.
            switch(_chartLiveState)
            {
                case ChartLiveState.WaitingHistogram:
                    {
                        _commandState = CommandState.Idle;
                        _chartLiveState = ChartLiveState.Idle;
                        OnOperationFinished(Operation, new TimeoutRemoteModelException());
                        return;
                    }
                case ChartLiveState.WaitingGetFunction:
                    {
                        _commandState = CommandState.Idle;
                        _chartLiveState = ChartLiveState.Idle;
                        OnOperationFinished(Operation, new TimeoutRemoteModelException());
                        return;
                    }
                default:
                    DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleTimeoutExpired", "Unexpected timeout in read chart live operation.");
                    break;
            }
            
        }

        public override void HandleMessageReceived(byte[] message, PCInterfaceProtocol.NACKErrorCode? nack)
        {
            try
            {
            // Only a GeneralTimeout NACK is handled here. Any other NACK code, or no NACK, falls
            // through, and the message is parsed according to the current state.
            if (nack == (PCInterfaceProtocol.NACKErrorCode?)PCInterfaceProtocol.NACKErrorCode.GeneralTimeout)
            {
                _commandState = CommandState.Idle;
                _chartLiveState = ChartLiveState.Idle;
                OnOperationFinished(Operation, new TimeoutRemoteModelException());
                return;
            }

                    switch (_chartLiveState)
                    {
                        //reading Histogram
                        case ChartLiveState.WaitingHistogram:
                            {
                                // A bad histogram reply ends the operation, and the state goes
                                // back to Idle.
                                if (!CanProcessHistogramResponse(message))
                                {
                                    _commandState = CommandState.Idle;
                                    _chartLiveState = ChartLiveState.Idle;
                                    OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
                                    return;
                                }
                                //stratos + stamp poll second message (read function)
                                _commandState = CommandState.SendingCommand;
                                // Both states change before the send. SendingCommand lets the
                                // coming HandleMessageSent act and arm the configuration timeout,
                                // and WaitingGetFunction routes the reply to the second branch.
                                _chartLiveState = ChartLiveState.WaitingGetFunction;
                                _timeoutTimer.Start(ResponseTimeout);
                                // Requests the flow-parameters function and
                                // LastDetectorCialibrationTime from the same address; this reply
                                // supplies the flow rates for the sample.
                                _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateTelrovexGetFunctionPoll(_commandDevice.Address, FuncID.DetectorFlowParameters, FuncID.LastDetectorCialibrationTime));

                                break;
                            }
                        //reading Function
                        case ChartLiveState.WaitingGetFunction:
                            {
                                if (!CanProcessGetFunctionResponse(message))
                                {
                                    _commandState = CommandState.Idle;
                                    _chartLiveState = ChartLiveState.Idle;
                                    OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
                                    return;
                                }
                                // The sample was already added inside
                                // CanProcessGetFunctionResponse, so finishing with a null error
                                // reports the new point.
                                _commandState = CommandState.Idle;
                                _chartLiveState = ChartLiveState.Idle;
                                OnOperationFinished(Operation, null);
                                break;
                            }
                        default:
                            DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageReceived", "Unexpected Telrovex Chart Live Response.");
                            break;
                    }
            }
            catch (SenseNETProtocolException ex)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, ToString(), "HandleMessageReceived", "SenseNETProtocolException catched in Telrovex Chart Live response processing. Exception: " + ex.Message);
                // A protocol exception raised while decoding in either step ends the operation
                // with ResponseProcessingRemoteModelException, the same result as a rejected
                // reply.
                _commandState = CommandState.Idle;
                _chartLiveState = ChartLiveState.Idle;
                OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
            }
        }

        private bool CanProcessHistogramResponse(byte[] message)
        {
            // A reply counts only if it is a valid SenseNET message matching ReqHistogram from the
            // polled address. Anything else leaves _modelHistogram unchanged and returns false.
            if (SenseNETProtocol.IsValidMsg(message) && SenseNETProtocol.IsExpectedMsg(Command.ReqHistogram, _commandDevice.Address, message))
            {
                DeviceHistogram histogram = SenseNETMessageDecoding.DecodeHistogramResponse(message, false);
                _modelHistogram = SenseNETProtocolToModelConverter.ConvertHistogram(histogram);
                return true;
            }
            return false; //Reading Telrovex Chart Live failed - operation failed
        }
        private bool CanProcessGetFunctionResponse(byte[] message)
        {
            if (SenseNETProtocol.IsValidMsg(message) && SenseNETProtocol.IsExpectedMsg(Command.GetFunction, _commandDevice.Address, message))
            {
                // The reply is decoded as detector settings and cast to both
                // TelrovexDetectorSettings types. A reply that decodes to another settings type
                // raises InvalidCastException, which the catch in HandleMessageReceived does not
                // handle.
                SenseNET.TelrovexDetectorSettings response = (SenseNET.TelrovexDetectorSettings)SenseNETMessageDecoding.DecodeTelrovexGetFunctionResponse(message, true);
                RemoteModel.Model.TelrovexDetectorSettings settings = (RemoteModel.Model.TelrovexDetectorSettings)SenseNETProtocolToModelConverter.ConvertTelrovexSettings(response, _commandDevice.Settings.DevInfo.DeviceType);
                // The chart is re-read from the Device passed to the constructor. When
                // isFirstSample was false, the sample therefore goes onto the chart left there by
                // an earlier operation.
                _chartRepository = (RemoteModel.Model.TelrovexChartRecord)((Detector)_commandDevice).Chart;
                AddNewSample(_chartRepository, _modelHistogram, settings);
                // The updated chart is also written onto the repository's device at this address
                // when one exists. Either way a valid reply returns true, so a missing device does
                // not fail the operation.
                if (_repository.GetDevice(_commandDevice.Address) != null)
                {
                    ((_repository.GetDevice(_commandDevice.Address) as Detector)).Chart = _chartRepository;
                    return true;
                }
                return true; //device doesn't exist
            }
            return false; //Reading Telrovex Chart Live failed - operation failed
        }

        private void AddNewSample(RemoteModel.Model.TelrovexChartRecord chartRepository, Histogram modelHistogram, RemoteModel.Model.TelrovexDetectorSettings modelSettings)
        {
            // HSSD2 flow settings carry four channel rates, indexed 0 to 3, and each becomes one
            // flow value of the sample. All values in the sample share one DateTime.Now stamp.
            if (_commandDevice is Hssd2Detector)
            {
                DeviceFlowHSSD2 flow = (DeviceFlowHSSD2)modelSettings.DevFlow;
                ((HSSD2ChartRecord)chartRepository).AddChartSample(
                    modelHistogram.DetectorOutput, modelHistogram.Fire1, flow.FlowRate[0].FlowRate, flow.FlowRate[1].FlowRate,flow.FlowRate[2].FlowRate, flow.FlowRate[3].FlowRate, DateTime.Now);
            }
            else
            {
                // Other devices supply one flow rate, but the DevFlow type depends on the device
                // type: Nano, the AS_1000 and L_StampME group, and a default type for the rest. A
                // DevFlow of any other type makes the cast throw InvalidCastException.
                switch (_commandDevice.Settings.DevInfo.DeviceType)
                {
                    case SenseNET.DeviceType.Nano:
                        {
                            DeviceFlowStratosNano flow = (DeviceFlowStratosNano)modelSettings.DevFlow;
                            chartRepository.AddChartSample(modelHistogram.DetectorOutput, modelHistogram.Fire1, flow.FlowRate.FlowRate, DateTime.Now);
                            break;
                        }
                    case SenseNET.DeviceType.AS_1000:
                    case SenseNET.DeviceType.AS_1000_A:
                    case SenseNET.DeviceType.AS_1000_A_RHide:
                    case SenseNET.DeviceType.AS_1000_A_PAHide:
                    case SenseNET.DeviceType.AS_1000_A_4_105_00:
                    case SenseNET.DeviceType.AS_1000_A_RHide_4_105_00:
                    case SenseNET.DeviceType.L_StampME:
                        {
                            DeviceFlowStampStratos flow = (DeviceFlowStampStratos)modelSettings.DevFlow;
                            chartRepository.AddChartSample(modelHistogram.DetectorOutput, modelHistogram.Fire1, flow.FlowRate.FlowRate, DateTime.Now);
                            break;
                        }
                    default:
                        {
                            DeviceFlowOther flow = (DeviceFlowOther)modelSettings.DevFlow;
                            chartRepository.AddChartSample(modelHistogram.DetectorOutput, modelHistogram.Fire1, flow.FlowRate.FlowRate, DateTime.Now);
                            break;
                        }

                }
            }
            
        }

    }
}
