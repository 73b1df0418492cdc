/*
 * Reads a device's stored chart record and, for HSSD2 detectors, follows it with a get-function
 * poll for flow settings. Start sends the chart-record poll. HandleMessageReceived decodes the
 * reply into a chart on the repository device and polls again after a failed reply until three
 * have failed; it then either finishes or moves _chartState to ReadingSettings for the second
 * poll. HandleMessageSent picks the reply timeout from _chartState, and _commandState tells
 * HandleTimeoutExpired whether a timeout should end the operation. Results are written to the
 * repository's device entry for the address, not to the Device passed in.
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
    public class ReadTelrovexChartRecordOperation : BaseOperation
    {
        #region Class members
        /// <summary>
        /// Which reply is awaited. Start sets ReadingChart, and only HSSD2 detectors move on to
        /// ReadingSettings.
        /// </summary>
        private enum ASChartState { ReadingChart, ReadingSettings, Idle }
        private ASChartState _chartState = ASChartState.Idle;

        /// <summary>
        /// _blocking drops replies to an TelrovexDetector that arrive while a reply is still being
        /// processed.
        /// </summary>
        private bool _blocking = false;
        /// <summary>
        /// Counts failed chart-record replies in this run and is reset by Start; at three the
        /// operation fails instead of polling again.
        /// </summary>
        private int _counter = 0;
        #endregion

        public ReadTelrovexChartRecordOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, Device device)
        {
            Operation = MainState.ReadingChartRecord;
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
            _chartState = ASChartState.ReadingChart;
            _timeoutTimer.Start(Timeouts.ReadChartRecordResponse);
            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateTelrovexChartRecordPoll(_commandDevice.Address));
        }

        public override void HandleMessageSent(byte[] message)
        {
            // Every send report is accepted, and the timer restarts with the chart-record or
            // configuration timeout for the current step. In Idle the timer stays stopped.
            _commandState = CommandState.WaitingForResponse;
            _timeoutTimer.Stop();
            switch (_chartState)
            {
                case ASChartState.ReadingChart:
                    _timeoutTimer.Start(Timeouts.ReadChartRecordResponse);
                    break;
                case ASChartState.ReadingSettings:
                    _timeoutTimer.Start(Timeouts.ReadConfigurationResponse);
                    break;
            }
            
        }

        public override void HandleTimeoutExpired()
        {
            // A timeout ends the operation only while a poll is pending; once _commandState is
            // Idle it is just logged.
            if (_commandState == CommandState.SendingCommand || _commandState == CommandState.WaitingForResponse)
            {
                _commandState = CommandState.Idle;
                OnOperationFinished(Operation, new TimeoutRemoteModelException());
            }
            else
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleTimeoutExpired", "Unexpected timeout in read telrovex chart record operation.");
        }

        public override void HandleMessageReceived(byte[] message, PCInterfaceProtocol.NACKErrorCode? nack)
        {
            // Replies are dropped only for TelrovexDetector devices; for other devices they are
            // processed even while _blocking is set.
            if (_blocking && _commandDevice is TelrovexDetector)
                return; //ignore stratos/stamp messages!!
            _blocking = true;
            try
            {
                // An invalid message or field fails the operation with a processing error,
                // GeneralTimeout fails it with a timeout, and any other code is dropped while the
                // operation keeps waiting. These early returns leave _commandState unchanged.
                if (nack != null)
                {
                    if (nack == PCInterfaceProtocol.NACKErrorCode.GeneralInvalidMessage || nack == PCInterfaceProtocol.NACKErrorCode.GeneralInvalidMessageField)
                    {
                        OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
                        _blocking = false;
                        return;
                    }
                    if (nack == PCInterfaceProtocol.NACKErrorCode.GeneralTimeout)
                    {
                        OnOperationFinished(Operation, new TimeoutRemoteModelException());
                        _blocking = false;
                        return;
                    }
                    _blocking = false;//in this case we just ignore the message
                    return;
                }
                switch (_chartState)
                {
                    case ASChartState.ReadingChart:
                        {

                            if (!CanProcessGetChartRecordResponse(message))
                            {
                                // Example: the first and second failed replies raise _counter to 1
                                // and 2 and each sends a new poll; the third makes it 3 and the
                                // operation fails, so at most three polls go out.
                                _counter++;
                                if (_counter < 3)
                                {
                                    // Resetting to SendingCommand means the coming send report
                                    // re-arms the chart-record timeout.
                                    _commandState = CommandState.SendingCommand;
                                    _chartState = ASChartState.ReadingChart;
                                    _blocking = false;
                                    _timeoutTimer.Start(Timeouts.ReadChartRecordResponse);
                                    _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateTelrovexChartRecordPoll(_commandDevice.Address));
                                    return;
                                }
                                OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
                                break;
                            }
                            if (_commandDevice is Hssd2Detector)
                            {
                                //hssd2 need to get the DFP 181 function too 
                                _blocking = false;
                                // ResponseTimeout is armed before the send. Because _chartState is
                                // already ReadingSettings when the send report arrives,
                                // HandleMessageSent switches the timer to the configuration
                                // timeout.
                                _timeoutTimer.Start(ResponseTimeout);
                                _chartState = ASChartState.ReadingSettings;
                                _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateTelrovexGetFunctionPoll(_commandDevice.Address, FuncID.DetectorFlowParameters, FuncID.LastDetectorCialibrationTime));
                                return;
                            }
                            else
                            {
                                _chartState = ASChartState.Idle;
                                OnOperationFinished(Operation, null);
                            }
                            break;
                        }
                    case ASChartState.ReadingSettings:
                        {
                            // The settings reply gets no retry, so one bad reply ends the
                            // operation.
                            if (!CanProcessGetFunctionResponse(message))
                            {
                                OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
                                
                            }
                            else
                            {
                                OnOperationFinished(Operation, null);
                            }
                            _chartState = ASChartState.Idle;
                            break;
                        }
                }
                
            }
            catch (SenseNETProtocolException ex)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, ToString(), "HandleMessageReceived", "SenseNETProtocolException catched in TelrovexChartRecord response processing. Exception: " + ex.Message);
                OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
            }
            // Reached on every path that does not return early.
            _commandState = CommandState.Idle;
            _blocking = false;
        }

        private bool CanProcessGetChartRecordResponse(byte[] message)
        {
            // The reply must be a valid message matching ReqTelrovexChartRecord from this address.
            // The decoded index is not used.
            if (SenseNETProtocol.IsValidMsg(message) && SenseNETProtocol.IsExpectedMsg(Command.ReqTelrovexChartRecord, _commandDevice.Address, message))
            {
                int index;
                SenseNET.TelrovexChartRecord response = SenseNETMessageDecoding.DecodeTelrovexChartRecordResponse(message, out index);
                if(response == null)
                    return false;
                ChartRecord chart = SenseNETProtocolToModelConverter.ConvertTelrovexChartRecord(response);
                // With no repository device at this address the method returns false, so a missing
                // device counts as a failed reply and is polled again, unlike in the settings
                // step.
                if (_repository.GetDevice(_commandDevice.Address) != null)
                {
                    ((Detector)_repository.GetDevice(_commandDevice.Address)).Chart = chart;
                    return true;
                }
            }
            return false;
        }

        private bool CanProcessGetFunctionResponse(byte[] message)
        {
            if (SenseNETProtocol.IsValidMsg(message))
            {
                // When the device address is 0, any GetFunction reply is accepted whatever address
                // it carries; otherwise the reply must come from the polled address.
                if((_commandDevice.Address == 0 && SenseNETDecodingTools.DecodeMessageType(message) == Command.GetFunction)//for the factory test
                    || SenseNETProtocol.IsExpectedMsg(Command.GetFunction, _commandDevice.Address, message))
                { 
                    SenseNET.DeviceSettings response = SenseNETMessageDecoding.DecodeTelrovexGetFunctionResponse(message, _commandDevice is Detector);
                    RemoteModel.Model.DeviceSettings settings = SenseNETProtocolToModelConverter.ConvertTelrovexSettings(response, _commandDevice.Settings.DevInfo.DeviceType);
                    // The polled address is written into the converted settings, so stored
                    // settings carry it even when the reply was accepted under the address-0 rule.
                    settings.DevInfo.DeviceAddress = this._commandDevice.Address;
                    // A valid reply returns true even with no matching repository device; in that
                    // case the settings are not stored.
                    if (_repository.GetDevice(_commandDevice.Address) != null)
                    {
                        _repository.GetDevice(_commandDevice.Address).Settings = settings;
                        return true;
                    }
                    return true; //device doesn't exist
                }
            }  
            return false; //Reading Telrovex Settings failed - operation failed
        }

    }
}
