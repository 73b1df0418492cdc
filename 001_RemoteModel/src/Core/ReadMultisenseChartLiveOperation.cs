/*
 * Takes one live sample for a Multisense detector's chart. Start sends a status poll, and the
 * reply is decoded, converted to a model status, and added to the device's chart as one
 * time-stamped point of levels and temperature. Each instance finishes after a single reply,
 * timeout or protocol error. A live chart is therefore built by running one operation per sample,
 * with isFirstSample true when a fresh chart should be attached first.
 */
using System;
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Exceptions;
using RemoteModel.Helpers;
using RemoteModel.Model;
using SenseNET;
using System.Collections.Generic;
using DeviceStatus = RemoteModel.Model.DeviceStatus;
using MultisenseChartRecord = RemoteModel.Model.MultisenseChartRecord;

namespace RemoteModel.Core
{
    public class ReadMultisenseChartLiveOperation : BaseOperation
    {
        /// <summary>
        /// Only WaitingStatus and Idle are used here, and every finish sets Idle.
        /// </summary>
        private ChartLiveState _chartLiveState;

        public ReadMultisenseChartLiveOperation(IDeviceRepository repository, IComManager comManager,
            ITimer timeoutTimer, Device device, bool isFirstSample)
        {
            Operation = MainState.ReadingChartLive;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _repository = repository;
            _chartLiveState = ChartLiveState.WaitingStatus;
            _commandState = CommandState.SendingCommand;

            _commandDevice = device;

            // A new chart of seven empty lines replaces whatever chart the device held, and the
            // same timeStamps list instance is passed to every line. The cast throws
            // InvalidCastException if the device is not a MultisenseDetector.
            if (isFirstSample)
            {
                List<DateTime> timeStamps = new List<DateTime>();
                var chart = new MultisenseChartRecord(
                    new ChartLine(ChartLineType.DetectorLevel, new List<double>(), timeStamps),
                    new ChartLine(ChartLineType.Fire1, new List<double>(), timeStamps),
                    new ChartLine(ChartLineType.Flow1, new List<double>(), timeStamps),
                    new ChartLine(ChartLineType.Fire2, new List<double>(), timeStamps),
                    new ChartLine(ChartLineType.PreAlarm, new List<double>(), timeStamps),
                    new ChartLine(ChartLineType.AuxAlarm, new List<double>(), timeStamps),
                    new ChartLine(ChartLineType.Temperature, new List<double>(), timeStamps));
                chart.ClearChartSamples();
                ((MultisenseDetector)_commandDevice).Chart = chart;
            }
        }

        public override void Start()
        {
            // ResponseTimeout covers the send, and HandleMessageSent swaps it for a 5000 ms
            // response wait.
            _timeoutTimer.Start(ResponseTimeout);
            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateStatusPoll(_commandDevice.Address));
        }

        public override void HandleMessageSent(byte[] message)
        {
            if (_commandState == CommandState.SendingCommand)
            {
                _commandState = CommandState.WaitingForResponse;
                _timeoutTimer.Stop();                
                _timeoutTimer.Start(5000);                
            }
            else
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleMessageSent", "Unexpected message sent in Chart Live operation.");
        }

        public override void HandleTimeoutExpired()
        {
            // Only WaitingStatus finishes with TimeoutRemoteModelException. After a finish the
            // state is Idle, and a late expiry is only traced.
            switch (_chartLiveState)
            {
                case ChartLiveState.WaitingStatus:
                    _commandState = CommandState.Idle;
                    _chartLiveState = ChartLiveState.Idle;
                    base.OnOperationFinished(Operation, new TimeoutRemoteModelException());
                    break;
                default:
                    DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleTimeoutExpired", "Unexpected timeout in read chart live operation.");
                    break;
            }
        }

        public override void HandleMessageReceived(byte[] message, PCInterfaceProtocol.NACKErrorCode? nack)
        {
            try
            {
                // There is no address or type filtering before the check. Any received message
                // that is not this device's valid status response ends the operation with
                // ResponseProcessingRemoteModelException.
                switch (_chartLiveState)
                {
                    case ChartLiveState.WaitingStatus:
                        if(!CanProcessStatusResponse(message))
                        {
                            _commandState = CommandState.Idle;
                            _chartLiveState = ChartLiveState.Idle;
                            base.OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
                            return;
                        }
                        _commandState = CommandState.Idle;
                        _chartLiveState = ChartLiveState.Idle;
                        base.OnOperationFinished(Operation, null);

                        break;
                    default:
                        DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleMessageReceived", "Unexpected ModuLaser Chart Live Response.");
                        break;
                }
            }
            catch (SenseNET.SenseNETProtocolException snpEx)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, this.ToString(), "HandleMessageReceived", 
                    "SenseNETProtocolException catched in ModuLaser Chart Live response processing. Exception: " + snpEx.Message);
                _commandState = CommandState.Idle;
                _chartLiveState = ChartLiveState.Idle;
                base.OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
            }
        }

        /// <summary>
        /// Checks, decodes and converts the status, then adds a sample to the polled device's
        /// chart. That chart is set on the repository's device when one exists. After a valid reply
        /// true is returned either way.
        /// </summary>
        private bool CanProcessStatusResponse(byte[] message)
        {
            if (SenseNETProtocol.IsValidMsg(message) &&
                SenseNETProtocol.IsExpectedMsg(SenseNET.Command.SN_DETECTOR_STATUS_RESPONSE, _commandDevice.Address, message))
            {
                var snDeviceStatus = SenseNETMessageDecoding.DecodeStatusResponse(message);
                var modelStatus = SenseNETProtocolToModelConverter.ConvertStatus(snDeviceStatus);
                // The chart is taken from the polled device and must already be a
                // MultisenseChartRecord, which needs an earlier run with isFirstSample.
                var chartRepository = (MultisenseChartRecord)((Detector)_commandDevice).Chart;
                AddNewSample(chartRepository, modelStatus);

                if (_repository.GetDevice(_commandDevice.Address) != null)
                {
                    (_repository.GetDevice(_commandDevice.Address) as Detector).Chart = chartRepository;
                    return true;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The argument order maps status fields to chart lines: detector level, Fire1, flow,
        /// Fire2, pre-alarm, aux and temperature. This is the same order as the lines in the
        /// constructor. The time stamp is the local clock when the reply is processed, not a time
        /// from the device.
        /// </summary>
        private void AddNewSample(MultisenseChartRecord chartRepository, DeviceStatus modelStatus)
        {
            chartRepository.AddChartSample(modelStatus.DetectorLevel, modelStatus.Fire1Level, modelStatus.Flow, 
                modelStatus.Fire2Level, modelStatus.PreAlarmLevel, modelStatus.AuxLevel, modelStatus.Temperature, DateTime.Now);
        }
    }
}
