/*
 * Downloads a chart record file from a multisense detector over the SenseNET protocol, as a state
 * machine driven by the communication callbacks. Start sends a prepare poll, and its reply
 * switches the operation to reading segments one request at a time. Segment 0 announces the
 * segment count, file length and estimated sample count. Each later segment is buffered whole and
 * also decoded into the device's offline chart, and into its live chart when the estimate is small
 * enough; otherwise the buffer is decoded into the live chart at the end. _fileState and
 * _commandState are shared by Start, HandleMessageSent, HandleMessageReceived and
 * HandleTimeoutExpired. Every ending goes through OnOperationFinished, with null on success or
 * abort and an exception otherwise.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using PCInterfaceProtocol;
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Exceptions;
using RemoteModel.Helpers;
using RemoteModel.Model;
using SenseNET;
using Command = SenseNET.Command;

namespace RemoteModel.Core
{
    public class ReadMultisenseChartRecordOperation : BaseOperation
    {
        /// <summary>
        /// Segment ID used both to request a cancel and to recognise a cancel answer from the
        /// device: 0xFFFFFFFF for protocol Version6, Version7, Version8 and Detector, and 0xFFFF
        /// for any other version.
        /// </summary>
        private uint CancelTransmissionId
        {
            get
            {
                if ((SenseNETProtocol.SenseNETProtocolVersion == SenseNETVersion.Version6) || 
                    (SenseNETProtocol.SenseNETProtocolVersion == SenseNETVersion.Version7) || 
                    (SenseNETProtocol.SenseNETProtocolVersion == SenseNETVersion.Version8) ||
                    (SenseNETProtocol.SenseNETProtocolVersion == SenseNETVersion.Detector))
                {
                    return 0xFFFFFFFF;
                }
                return 0xFFFF;
            }
        }

        /// <summary>
        /// Counts consecutive NACKs. It is reset to 0 by every non-NACK response, so the retry
        /// limit in HandleMessageReceived applies only to NACKs received back to back.
        /// </summary>
        private int _counter;
        /// <summary>
        /// True when segment 0 estimated at most MaxSamplesToDynamicallyDisplay samples. Each
        /// segment is then also decoded into the live Chart, and the final whole-file decode is
        /// skipped.
        /// </summary>
        private bool DynamicallyDisplayOption { get; set; }
        /// <summary>
        /// Example: an estimate of 80,000 samples enables dynamic display; 250,000 disables it, so
        /// the live chart is built only from the full buffer at the end.
        /// </summary>
        public const double MaxSamplesToDynamicallyDisplay = 100000.0;
        /// <summary>
        /// Phase of the download: Preparing until the prepare reply arrives, then ReadingSegments,
        /// then Cancelling if the user aborted, and Idle when finished or failed.
        /// </summary>
        private FileReadState _fileState;
        private FileID _currentFileID;
        private uint _currentFileSegment;
        /// <summary>
        /// Taken from the segment 0 header. Segments 0 through this number are requested, so N
        /// announced segments mean N + 1 requests after the prepare poll.
        /// </summary>
        private int _currentFileNumSegments;
        /// <summary>
        /// Announced file length from segment 0. It must lie in 0..int.MaxValue/2 so that doubling
        /// it for the buffer size cannot overflow.
        /// </summary>
        private int _currentFileLength;        
        private byte _currentFileFormat;
        /// <summary>
        /// Whole-file buffer of twice the announced length. Segment data is appended at
        /// _currentStoredFileDataLength, which never exceeds the buffer size because of the check
        /// made before each copy.
        /// </summary>
        private byte[] _currentFileData;
        private int _currentStoredFileDataLength;
        private ChartMode _mode;
        private DateTime _startDate;
        private DateTime _endDate;
        private int _numberSamples;
        /// <summary>
        /// Leftover bytes returned by the live-chart decoders and fed back into the next segment's
        /// decode. It is kept apart from _restOffline because both charts decode the same segments
        /// independently.
        /// </summary>
        private byte[] _rest;
        /// <summary>
        /// Leftover bytes for the offline-chart decoders, carried from each segment to the next in
        /// the same way as _rest.
        /// </summary>
        private byte[] _restOffline;
        /// <summary>
        /// Sample estimate from segment 0. It selects dynamic display and is reported in each
        /// FileProgressInfo.
        /// </summary>
        private double _estimatedSamples;
        /// <summary>
        /// Set only by the constructor that takes dates. Start needs it to tell a graphical record
        /// limited by dates from one without limits.
        /// </summary>
        private bool _isBetweenDates;

        /// <summary>
        /// Timestamp list produced when a graphical chart is converted. Graphical samples arrive
        /// without times and take theirs from this list by index.
        /// </summary>
        private ObservableCollection<DateTime> _graphicalTime;

        /// <summary>
        /// Builds an operation with no dates or sample count; Start then sends null dates and 0
        /// unless the mode is DateTimePeriod, which sends the default dates.
        /// </summary>
        public ReadMultisenseChartRecordOperation(IDeviceRepository repository,
                                                   IComManager comManager,
                                                   ITimer timeoutTimer,
                                                   Device device,                                                   
                                                   ChartMode mode)
        {
            Operation = MainState.ReadingChartRecord;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _repository = repository;
            DynamicFileDownload = true;
            _commandState = CommandState.SendingCommand;
            UserRequest = AsyncUserRequest.None;
            _commandDevice = device;
            _mode = mode;
            _isBetweenDates = false;
        }

        /// <summary>
        /// Builds an operation limited by dates. Start passes the dates for DateTimePeriod, and for
        /// GraphicalChartRecord because _isBetweenDates is true.
        /// </summary>
        public ReadMultisenseChartRecordOperation(IDeviceRepository repository,
                                           IComManager comManager,
                                           ITimer timeoutTimer,
                                           Device device,
                                           DateTime startDate,
                                           DateTime endDate,
                                           ChartMode mode)
        {
            Operation = MainState.ReadingChartRecord;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _repository = repository;
            DynamicFileDownload = true;
            _commandState = CommandState.SendingCommand;
            UserRequest = AsyncUserRequest.None;
            _commandDevice = device;
            _mode = mode;
            _startDate = startDate;
            _endDate = endDate;
            _isBetweenDates = true;
        }
        /// <summary>
        /// Builds an operation that always uses ChartMode.NumberRecords and asks the device for
        /// numberSamples records.
        /// </summary>
        public ReadMultisenseChartRecordOperation(IDeviceRepository repository,
                                                   IComManager comManager,
                                                   ITimer timeoutTimer,
                                                   Device device,
                                                   int numberSamples)
        {
            Operation = MainState.ReadingChartRecord;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _repository = repository;
            DynamicFileDownload = true;
            _commandState = CommandState.SendingCommand;
            UserRequest = AsyncUserRequest.None;
            _commandDevice = device;
            _mode = ChartMode.NumberRecords;
            _numberSamples = numberSamples;
            _isBetweenDates = false;
        }

        /// <summary>
        /// Starts the download by sending the prepare poll. The timer is armed with ResponseTimeout
        /// before sending; HandleMessageSent swaps it for the longer chart response timeout once
        /// the message is sent.
        /// </summary>
        public override void Start()
        {
            _commandState = CommandState.SendingCommand;
            // send the PrepareChartRecord message
            _fileState = FileReadState.Preparing;

            _timeoutTimer.Start(ResponseTimeout);
            // End date is passed before start date in both dated branches. NumberRecords sends
            // only the count, and every other case sends nulls and 0.
            if (_mode == ChartMode.DateTimePeriod)
            {
                _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreatePrepareChartRecordPoll(_commandDevice.Address, _mode, _endDate, _startDate, 0));
            }
            else if ((_mode == ChartMode.GraphicalChartRecord) && (_isBetweenDates))
            {
                _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreatePrepareChartRecordPoll(_commandDevice.Address, _mode, _endDate, _startDate, 0));
            }
            else if (_mode == ChartMode.NumberRecords)
            {
                _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreatePrepareChartRecordPoll(_commandDevice.Address, _mode, null, null, _numberSamples));
            }
            else
            {
                _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreatePrepareChartRecordPoll(_commandDevice.Address, _mode, null, null, 0));
            }
        }

        /// <summary>
        /// Only records the request; nothing is sent here. The next response acts on it: in
        /// Preparing the operation ends at once, and during segment reading a cancel poll is sent.
        /// </summary>
        public override void Cancel()
        {
            UserRequest = AsyncUserRequest.Aborting;
        }

        /// <summary>
        /// Restarts the timer with the wait suited to the message just sent. The prepare reply gets
        /// Timeouts.ReadChartRecordResponse; segment and cancel replies get
        /// Timeouts.ReadFileResponse.
        /// </summary>
        public override void HandleMessageSent(byte[] message)
        {
            switch (_fileState)
            {
                case FileReadState.Preparing:
                    _commandState = CommandState.WaitingForResponse;
                    _timeoutTimer.Stop();
                    _timeoutTimer.Start(Timeouts.ReadChartRecordResponse);
                    break;
                case FileReadState.ReadingSegments:
                case FileReadState.Cancelling:
                    _commandState = CommandState.WaitingForResponse;
                    _timeoutTimer.Stop();
                    _timeoutTimer.Start(Timeouts.ReadFileResponse);
                    break;
                default:
                    DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageSent", "Unexpected message sent in reading multisense chart recording operation.");
                    break;
            }
        }

        /// <summary>
        /// A timeout while sending or waiting ends the operation with TimeoutRemoteModelException;
        /// in any other command state it is only logged.
        /// </summary>
        public override void HandleTimeoutExpired()
        {
            switch (_commandState)
            {
                case CommandState.SendingCommand:
                case CommandState.WaitingForResponse:
                    _commandState = CommandState.Idle;
                    DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleTimeoutExpired", "Timeout in state: " + _commandState.ToString());
                    OnOperationFinished(Operation, new TimeoutRemoteModelException());
                    break;
                default:
                    DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleTimeoutExpired", "Unexpected timeout in reading multisense chart recording operation.");
                    break;
            }
        }

        /// <summary>
        /// Central dispatcher. NACKs are handled first; any other message is routed by _fileState
        /// to prepare-reply handling, segment handling or cancel completion. Protocol decoding
        /// errors and device-side cancels thrown by the helpers are turned into OnOperationFinished
        /// calls here.
        /// </summary>
        public override void HandleMessageReceived(byte[] message, NACKErrorCode? nack)
        {            
            try
            {
                if (nack != null)
                {
                    // A SenseNET timeout NACK is retried by resending the prepare poll, built the
                    // same way as in Start. Counter values 1 and 2 resend it, and the third NACK
                    // in a row (counter 3) ends the operation with a timeout.
                    _counter++;
                    if (nack == NACKErrorCode.SenseNET_Timeout)
                    {
                        if (_counter > 2)
                        {
                            DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageReceived", "NACK type received: SenseNET Timeout.");                            
                            _fileState = FileReadState.Idle;
                            _commandState = CommandState.Idle;
                            OnOperationFinished(Operation, new TimeoutRemoteModelException());
                        }
                        else
                        {
                            DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageReceived", "NACK type received: SenseNET Timeout. _counter: " + _counter);
                            _timeoutTimer.Start(ResponseTimeout);
                            if (_mode == ChartMode.DateTimePeriod)
                            {
                                _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreatePrepareChartRecordPoll(_commandDevice.Address, _mode, _endDate, _startDate, 0));
                            }
                            else if ((_mode == ChartMode.GraphicalChartRecord) && (_isBetweenDates))
                            {
                                _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreatePrepareChartRecordPoll(_commandDevice.Address, _mode, _endDate, _startDate, 0));
                            }
                            else if (_mode == ChartMode.NumberRecords)
                            {
                                _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreatePrepareChartRecordPoll(_commandDevice.Address, _mode, null, null, _numberSamples));
                            }
                            else
                            {
                                _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreatePrepareChartRecordPoll(_commandDevice.Address, _mode, null, null, 0));
                            }
                        }
                    }
                    else
                    {
                        // Any NACK other than a SenseNET timeout ends the operation at once,
                        // whatever the retry count.
                        DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageReceived", "NACK type received: " + nack.ToString());
                        _commandState = CommandState.Idle;
                        _fileState = FileReadState.Idle;
                        OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
                    }
                    return;
                }

                // A real response breaks the NACK run, so later timeout NACKs again get two
                // retries.
                _counter = 0;
                switch (_fileState)
                {
                    case FileReadState.Preparing:
                        // After a valid prepare reply, the file ID is chosen by mode and segment 0
                        // is requested first. Its reply carries the header that fills the segment
                        // count, length and estimate.
                        if (CanProcessPrepareChartRecordResponse(message))
                        {
                            _fileState = FileReadState.ReadingSegments;
                            if (_mode == ChartMode.GraphicalChartRecord)
                            {
                                 _currentFileID = FileID.GraphicalChartRecord;
                            }
                            else
                            {
                                _currentFileID = FileID.ChartRecord;
                            }
                            _currentFileSegment = 0;
                            // update progress bar
                            CalculateReceptionProgressPercentage(_currentFileSegment, _currentFileNumSegments);
                            FileProgress = new FileProgressInfo(_currentFileSegment, _currentFileNumSegments, _currentFileID, _estimatedSamples);

                            // A cancel that arrived while preparing ends the operation cleanly
                            // with no error and no cancel poll, since no segment transfer has
                            // started. Any other request value leaves the operation waiting.
                            switch (UserRequest)
                            {
                                case AsyncUserRequest.Aborting:
                                    UserRequest = AsyncUserRequest.Aborted;
                                    DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), "HandleMessageReceived", "Manual transmission aborted.");
                                    OnOperationFinished(Operation, null);
                                    break;

                                case AsyncUserRequest.None:
                                    ReadNextFileSegment();
                                    break;
                            }
                        }
                        else
                        {
                            _commandState = CommandState.Idle;
                            _fileState = FileReadState.Idle;
                            DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageReceived", "Error processing the message received.");
                            
                            OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
                        }
                        break;

                    case FileReadState.ReadingSegments:
                        if (CanProcessReadFileSegmentResponse(message))
                        {
                            // The segment just received was number _currentFileSegment. While it
                            // is below the count, the next one is requested. Example: with a count
                            // of 3, replies for segments 0, 1 and 2 each lead to a further
                            // request, and the reply for segment 3 completes the file.
                            if (_currentFileSegment < _currentFileNumSegments)
                            {
                                _currentFileSegment++;
                                // update progress bar
                                switch (UserRequest)
                                {
                                    // Aborting mid-transfer asks the device to cancel with
                                    // CancelTransmissionId; the reply is then handled in the
                                    // Cancelling branch.
                                    case AsyncUserRequest.Aborting:
                                        DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), "HandleMessageReceived", "Manual transmission aborted.");
                                        _fileState = FileReadState.Cancelling;
                                        CancelTransmisionFile();
                                        break;

                                    case AsyncUserRequest.None:
                                        ReadNextFileSegment();
                                        // Progress is updated after the next request is sent,
                                        // using the segment number just requested.
                                        CalculateReceptionProgressPercentage(_currentFileSegment, _currentFileNumSegments);
                                        FileProgress = new FileProgressInfo(_currentFileSegment, _currentFileNumSegments, _currentFileID, _estimatedSamples);
                                        break;
                                }
                            }
                            else
                            {
                                // Without dynamic display, the live chart has not been built
                                // incrementally, so the whole buffer is decoded now. A decode that
                                // cannot store its result ends with a processing error.
                                if (!DynamicallyDisplayOption)
                                {
                                    if (!ProcessReceivedFile())
                                    {
                                        OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
                                        return;
                                    }
                                }

                                _commandState = CommandState.Idle;
                                _fileState = FileReadState.Idle;
                                OnOperationFinished(Operation, null);
                            }
                        }
                        else
                        {
                            _commandState = CommandState.Idle;
                            _fileState = FileReadState.Idle;
                            DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageReceived", "Error processing message received.");
                            OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
                        }
                        break;

                    // Any message in this state counts as the device's answer to the cancel poll;
                    // its contents are not checked, and the operation ends as a user abort.
                    case FileReadState.Cancelling:
                        UserRequest = AsyncUserRequest.Aborted;
                        DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), "HandleMessageReceived", "Manual transmission aborted.");
                        OnOperationFinished(Operation, null);
                        break;

                    default:
                        DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageReceived", "Unexpected file state in response of reading multisense chart recording operation.");
                        break;
                }
            }
            catch (SenseNETProtocolException sensenetException)
            {
                // Malformed protocol data ends the operation with a processing error. _fileState
                // and _commandState are left as they were.
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, ToString(), "HandleMessageReceived", "SenseNETProtocolException catched in reading multisense chart recording response processing. Exception: " + sensenetException.Message);
                OnOperationFinished(Operation, new ResponseProcessingRemoteModelException());
            }
            catch (CancelOfTransmissionFileException)
            {
                // Raised when a segment reply carries CancelTransmissionId instead of the expected
                // segment, meaning the device cancelled the transfer.
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageReceived", "Transmission Canceled.");
                OnOperationFinished(Operation, new CancelOfTransmissionFileException());
            }
        }

        /// <summary>
        /// Accepts only a valid PrepareChartRecord reply from this device's address. The result is
        /// whatever the decoder returns.
        /// </summary>
        private bool CanProcessPrepareChartRecordResponse(byte[] message)
        {
            if (SenseNETProtocol.IsValidMsg(message) && SenseNETProtocol.IsExpectedMsg(Command.PrepareChartRecord, _commandDevice.Address, message))
            {
                // The decoder takes this code by reference; its value after the call is not used
                // here.
                OperationResultErrorCode resultEC = OperationResultErrorCode.SlvToken_MaxCmd_Exceeded;
                return SenseNETMessageDecoding.DecodePrepareChartRecordEventLogResponse(message, ref resultEC);
            }
            return false;
        }

        /// <summary>
        /// Validates a ReadFileSegment reply from this device's address and handles it by segment
        /// number. Segment 0 sets up the header and buffer; later segments are stored and decoded
        /// into the charts. It returns false on any mismatch, and throws when the device answers
        /// with the cancel segment ID.
        /// </summary>
        private bool CanProcessReadFileSegmentResponse(byte[] message)
        {
            DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), "CanProcessReadFileSegmentResponse", "Starting processing received segment..");
            if (SenseNETProtocol.IsValidMsg(message) && SenseNETProtocol.IsExpectedMsg(Command.ReadFileSegment, _commandDevice.Address, message))
            {
                FileID fileID;
                uint segmentID;
                if (_currentFileSegment == 0)
                {
                    // Segment 0 carries only the header, no samples; its out values overwrite the
                    // file fields even if the ID check below then fails.
                    SenseNETMessageDecoding.DecodeFileSegment0Response(message, out fileID, out segmentID, out _currentFileNumSegments, out _currentFileLength, out _currentFileFormat, out _estimatedSamples);
                    if (_estimatedSamples <= MaxSamplesToDynamicallyDisplay)
                        DynamicallyDisplayOption = true;
                    else
                        DynamicallyDisplayOption = false;
                    // DynamicFileDownload is exposed to callers and mirrors the choice of dynamic
                    // display for this file.
                    DynamicFileDownload = DynamicallyDisplayOption;
                    if ((fileID == _currentFileID) && (segmentID == _currentFileSegment))
                    {
                        // Rejects lengths whose doubled buffer size would overflow int. Example:
                        // int.MaxValue/2 = 1073741823 doubles to 2147483646, which still fits.
                        if ((_currentFileLength < 0) || (_currentFileLength > int.MaxValue / 2))
                        {
                            DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "CanProcessReadFileSegmentResponse", "Invalid file length received: " + _currentFileLength);
                            return false;
                        }
                        // Allocating this buffer also resets the stored length to 0, so each
                        // segment 0 starts a fresh file.
                        _currentFileData = new byte[_currentFileLength * 2]; // to make sure we store all samples received
                        _currentStoredFileDataLength = 0;
                        return true;
                    }
                    // Checked only after the expected-segment test fails; a reply whose segment ID
                    // is neither the expected one nor the cancel ID falls through and returns
                    // false.
                    if (segmentID == CancelTransmissionId)
                    {
                        throw new CancelOfTransmissionFileException();
                    }
                }
                else
                {
                    // Raw segment payload, appended to the whole-file buffer used by
                    // ProcessReceivedFile.
                    byte[] data = SenseNETMessageDecoding.DecodeFileSegmentNResponse(message, out fileID, out segmentID);
                    if ((fileID == _currentFileID) && (segmentID == _currentFileSegment))
                    {
                        // Rejects a payload that would overrun the remaining buffer space.
                        // Example: a 1000-byte buffer holding 900 bytes accepts at most 100 more.
                        if ((data == null) || (_currentFileData == null) ||
                            (data.Length > _currentFileData.Length - _currentStoredFileDataLength))
                        {
                            DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "CanProcessReadFileSegmentResponse", "Segment data exceeds the announced file length.");
                            return false;
                        }
                        Array.Copy(data, 0, _currentFileData, _currentStoredFileDataLength, data.Length);
                        _currentStoredFileDataLength += data.Length;
                    
                        DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), "CanProcessReadFileSegmentResponse", "Storing data into the repository..");

                        // Segment 1 creates the offline chart and the first leftover bytes; later
                        // segments append samples and pass the leftover by ref so partial data can
                        // continue into the next segment.
                        if (segmentID == 1)
                        {
                            // This call also overwrites fileID and segmentID with the values the
                            // chart decoder reads from the same message.
                            if (!CanCreateNewChartRecord(message, out fileID, out segmentID, out _restOffline,  isOffline: true))
                            {
                                return false;
                            };
                        }
                        else
                        {
                            if (!CanAddChartSamples(message, out fileID, out segmentID, ref _restOffline, isOffline: true))
                            {
                                return false;
                            };
                        }                        

                        //Dynamically Display
                        if (DynamicallyDisplayOption)
                        {
                            // The same segment is decoded a second time into the live Chart, using
                            // its own leftover array _rest.
                            if (segmentID == 1)
                            {
                                if (!CanCreateNewChartRecord(message, out fileID, out segmentID, out _rest, isOffline: false))
                                {
                                    return false;
                                };
                            }
                            else
                            {
                                if (!CanAddChartSamples(message, out fileID, out segmentID, ref _rest, isOffline: false))
                                {
                                    return false;
                                };
                            }
                        }

                        return true;
                    }
                    else if (segmentID == CancelTransmissionId)
                    {
                        throw new CancelOfTransmissionFileException();
                    }
                }
            }
            // Reached for an invalid message, a reply for another command or address, or a segment
            // 0 reply whose file or segment ID does not match.
            return false;
        }

        /// <summary>
        /// Requests the segment numbered _currentFileSegment of the current file and sets the
        /// command state to SendingCommand, so a timeout is treated as a failure.
        /// </summary>
        private void ReadNextFileSegment()
        {
            _commandState = CommandState.SendingCommand;

            DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), "ReadNextFileSegment", "Requesting segment " + _currentFileSegment + " of " + _currentFileNumSegments);            
            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateFileSegmentPoll(_commandDevice.Address, _currentFileID, _currentFileSegment));
            // Arms a fixed 60000 ms timer for this request.
            _timeoutTimer.Start(60000);
        }

        /// <summary>
        /// Decodes the complete buffer into one chart and stores it as the device's live Chart. It
        /// returns false only when there is no device.
        /// </summary>
        private bool ProcessReceivedFile()
        {           

            SenseNET.MultisenseChartRecord sensenetChart = new SenseNET.MultisenseChartRecord();

            // AllRecords is decoded only here; with no default case, any other mode leaves the
            // empty chart created above.
            switch (_mode)
            {
                case ChartMode.GraphicalChartRecord:
                    sensenetChart = SenseNETMessageDecoding.DecodeGraphicalChartRecordFile(_currentFileData);
                    break;
                case ChartMode.DateTimePeriod:
                case ChartMode.AllRecords:
                case ChartMode.NumberRecords:
                    sensenetChart = SenseNETMessageDecoding.DecodeDateTimeChartRecordFile(_currentFileData);
                    break;
                
            }

            // In graphical mode this conversion also refills _graphicalTime.
            RemoteModel.Model.MultisenseChartRecord newChart = SenseNETProtocolToModelConverter.ConvertMultisenseChartRecord(sensenetChart, out _graphicalTime);
            // The cast to Detector throws InvalidCastException if the device is of another type.
            if (_commandDevice != null)
            {
                ((Detector)_commandDevice).Chart = newChart;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Sends a segment poll whose segment ID is CancelTransmissionId, which the device takes as
        /// a request to stop the transfer. The shorter ResponseTimeout applies to its answer.
        /// </summary>
        private void CancelTransmisionFile()
        {
            _commandState = CommandState.SendingCommand;

            DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), "CancelTransmisionFile", "Requesting Cancel of transmission... ");
            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateFileSegmentPoll(_commandDevice.Address, _currentFileID, CancelTransmissionId));
            _timeoutTimer.Start(ResponseTimeout);
        }

        /// <summary>
        /// Decodes segment 1, which starts the chart record, and stores a new chart either as the
        /// live Chart or as the offline chart. The leftover bytes it returns seed the later
        /// CanAddChartSamples calls.
        /// </summary>
        private bool CanCreateNewChartRecord(byte[] firstLogSegment, out FileID fileID, out uint segmentID, out byte[] rest, bool isOffline = false)
        {            
            SenseNET.MultisenseChartRecord sensenetChart = new SenseNET.MultisenseChartRecord();            
            RemoteModel.Model.MultisenseChartRecord newChart;            
            double estimatedSamples = 0.0;
            switch (_mode)
            {
                // Only the graphical decoder needs the announced file length. Its converted chart
                // also yields the timestamp list used to date later samples.
                case ChartMode.GraphicalChartRecord:                    
                    sensenetChart = SenseNETMessageDecoding.DecodeGraphicalChartRecordFileSegment1Response(firstLogSegment,
                                                                                       _currentFileLength,
                                                                                       out fileID,
                                                                                       out segmentID,
                                                                                       out rest, out estimatedSamples);
                    newChart = SenseNETProtocolToModelConverter.ConvertMultisenseChartRecord(sensenetChart, out _graphicalTime);
                    break;
                case ChartMode.DateTimePeriod:
                case ChartMode.NumberRecords:
                // DateTimePeriod, NumberRecords and any other mode share the date-time decoder;
                // this conversion does not touch _graphicalTime.
                default:                    
                    sensenetChart = SenseNETMessageDecoding.DecodeDateTimeChartRecordFileSegment1Response(firstLogSegment,                                                                                      
                                                                                      out fileID,
                                                                                      out segmentID,
                                                                                      out rest, out estimatedSamples);
                    newChart = SenseNETProtocolToModelConverter.ConvertMultisenseChartRecord(sensenetChart);
                    break;                
            }


           // The live chart goes to Detector.Chart and the offline one to
           // MultisenseDetector.OfflineChart; each cast throws InvalidCastException if the device
           // is not of that type.
           if (_commandDevice != null)
            {
                if (!isOffline)
                {
                    ((Detector)_commandDevice).Chart = newChart;
                }
                else
                {
                    ((MultisenseDetector)_commandDevice).OfflineChart= newChart;
                }                
                return true;
            }
            return false;
        }

        /// <summary>
        /// Decodes samples from a segment after the first and appends them to the live or offline
        /// chart. It returns false only when the decoder yields no sample list; rest carries
        /// leftover bytes in and out.
        /// </summary>
        private bool CanAddChartSamples(byte[] segment, out FileID fileID, out uint segmentID, ref byte[] rest, bool isOffline = false)
        {
            DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), "CanAddChartSamples", "Starting decoding samples..");
            List<MultisenseChartSample> sensenetSamples;
            switch (_mode)
            {
                case ChartMode.GraphicalChartRecord:
                    sensenetSamples = SenseNETMessageDecoding.DecodeGraphicalChartFileSegmentNResponse(segment, out fileID, out segmentID, ref rest);
                    break;

                case ChartMode.DateTimePeriod:
                case ChartMode.NumberRecords:
                default:
                    DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), "CanAddChartSamples", "Decoding chart file segment..");
                    sensenetSamples = SenseNETMessageDecoding.DecodeChartFileSegmentNResponse(segment, out fileID, out segmentID, ref rest);
                    break;
            }



            // A null list fails the whole segment, and the caller then ends the operation with a
            // processing error.
            if (sensenetSamples == null)
            {
                return false;
            }
            if (_commandDevice != null)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), "CanAddChartSamples", "Storing each sample into the repository..");
                Stopwatch stopWatch = Stopwatch.StartNew();
                // Graphical samples are dated from _graphicalTime, starting at the index equal to
                // the number of DetectorLevel entries already in the device's Chart.
                if (_mode == ChartMode.GraphicalChartRecord)
                {                      
                    int sampleCount = ((MultisenseDetector)_commandDevice).Chart.DetectorLevel.Count;
                    // Example: 300 existing entries, 50 new samples and 1000 timestamps give 350
                    // <= 1000, so the samples take times at indices 300 to 349. If the total is
                    // larger, nothing is added, but the method still returns true.
                    if (sampleCount + sensenetSamples.Count <= ((_graphicalTime).Count))
                    {
                        foreach (MultisenseChartSample sensenetSample in sensenetSamples)
                        {
                            sensenetSample.Time = (_graphicalTime)[sampleCount];
                            sampleCount++;
                        }

                        List<ChartLine> chartSamples = SenseNETProtocolToModelConverter.ConvertMultisenseSamplesToLinesList(sensenetSamples);
                        if (!isOffline)
                        {
                            AddNewSamples((RemoteModel.Model.MultisenseChartRecord)((MultisenseDetector)_commandDevice).Chart, chartSamples);
                        }
                        else
                        {
                            AddNewSamples((RemoteModel.Model.MultisenseChartRecord)((MultisenseDetector)_commandDevice).OfflineChart, chartSamples);
                        }
                    }
                    else
                    {
                        DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "CanAddChartSamples", "More samples received than expected, in graphical Chart record.");
                    }
                }
                else //Date-time chartRecord and NumberSamples
                {

                    // Date-time samples are converted without re-dating and appended to the chart
                    // chosen by isOffline.
                    List<ChartLine> chartSamples = SenseNETProtocolToModelConverter.ConvertMultisenseSamplesToLinesList(sensenetSamples);
                    if (!isOffline)
                    {
                        AddNewSamples((RemoteModel.Model.MultisenseChartRecord)((MultisenseDetector)_commandDevice).Chart, chartSamples);
                    }
                    else
                    {
                        AddNewSamples((RemoteModel.Model.MultisenseChartRecord)((MultisenseDetector)_commandDevice).OfflineChart, chartSamples);
                    }
                }
                // Measures only the conversion and storage step, for the trace log.
                stopWatch.Stop();
                var totalExecutionTime = stopWatch.ElapsedMilliseconds;
                DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), "CanAddChartSamples", "TOTAL EXECUTION TIME: " + totalExecutionTime + " [ms]");
            }

            return true;
        }
        /// <summary>
        /// Single place where decoded lines are appended to a chart model; both the live and the
        /// offline paths go through it.
        /// </summary>
        private void AddNewSamples(RemoteModel.Model.MultisenseChartRecord chartRepository, List<ChartLine> lines)
        {
            chartRepository.AddChartSamples(lines);
        }

    }
}
