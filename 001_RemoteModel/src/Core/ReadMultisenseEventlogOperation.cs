using System;
using System.Collections.Generic;
using System.Linq;
using PCInterfaceProtocol;
using SenseNET;
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Helpers;
using RemoteModel.Exceptions;
using RemoteModel.Model;
using Command = SenseNET.Command;

namespace RemoteModel.Core
{
    /// <summary>
    /// Class that implements the read operation.
    /// </summary>
    public class ReadMultisenseEventLogOperation : BaseOperation
    {
        #region Attributes

        /// <summary>
        /// Reading file substates.
        /// </summary>
        FileReadState _fileState;

        /// <summary>
        /// Current file ID.
        /// </summary>
        FileID _currentFileID;

        /// <summary>
        /// Current file segmnet in progress.
        /// </summary>
        uint _currentFileSegment;

        /// <summary>
        /// The number of segment that composes the file read
        /// </summary>
        int _currentFileNumSegments;

        /// <summary>
        /// Current file length
        /// </summary>
        int _currentFileLength;

        /// <summary>
        /// Current file format
        /// </summary>
        byte _currentFileFormat;

        /// <summary>
        /// Contains the current file
        /// </summary>
        byte[] _currentFileData;

        /// <summary>
        /// Is the number of bytes of the current file that are stores in _currentFileData
        /// </summary>
        int _currentStoredFileDataLength;

        /// <summary>
        /// Cancel showing file transmission ID.
        /// </summary>
        uint CancelTransmissionId
        {
            // PCI protocol v2.00, v2.10, v2.20 and an unknown version use uint.MaxValue as the
            // cancel segment ID, and every other version uses 65535. The same value is sent to
            // request a cancel and is also recognised in replies as a cancel from the device.
            get
            {
                // Ability PC Communication protocol.
                if (SenseNETProtocol.SenseNETProtocolVersion == SenseNETVersion.PCIProtocol_v2_00 || SenseNETProtocol.SenseNETProtocolVersion == SenseNETVersion.PCIProtocol_v2_10 ||
                    SenseNETProtocol.SenseNETProtocolVersion == SenseNETVersion.PCIProtocol_v2_20 ||
                    SenseNETProtocol.SenseNETProtocolVersion == SenseNETVersion.Unknown)
                {
                    return uint.MaxValue;
                }
                // Sense NET Communication protocol version 1.8 or higher.
                else
                {
                    return 65535u;
                }
            }
        }

        /// <summary>
        /// Contains the current desired log mode
        /// </summary>
        EventLogMode _mode;

        /// <summary>
        /// Desired start date
        /// </summary>
        DateTime _startDate;

        /// <summary>
        /// Desired end date
        /// </summary>
        DateTime _endDate;

        /// <summary>
        /// Desired number of events
        /// </summary>
        int _numberEvents;

        /// <summary>
        /// Rest present in data when Log file contains only one segment
        /// </summary>
        byte[] _rest;


        #endregion
            
        #region  Operation Interface

        /// <summary>
        /// Constructor with mode ReadAll
        /// </summary>
        /// <param name="repository">Repository to obtain the device.</param>
        /// <param name="comManager">The CommanManager to do the sends.</param>
        /// <param name="timeoutTimer">The timer for unexpected situations.</param>
        /// <param name="device">Device to be updated.</param>
        public ReadMultisenseEventLogOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, Device device)
        {
            // Set data.
            Operation = MainState.ReadingEventLog;

            // Nothing is sent here, because Start sends the prepare request. All three
            // constructors set the same state and differ only in _mode and its arguments.
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _repository = repository;
            DynamicFileDownload = true;
            _commandState = CommandState.SendingCommand;

            UserRequest = AsyncUserRequest.None;

            _commandDevice = device;

            _mode = EventLogMode.ReadAll;
        }

        /// <summary>
        /// Constructor with mode ByDate
        /// </summary>
        /// <param name="repository">Repository to obtain the device.</param>
        /// <param name="comManager">The CommanManager to do the sends.</param>
        /// <param name="timeoutTimer">The timer for unexpected situations.</param>
        /// <param name="device">Device to be updated.</param>
        public ReadMultisenseEventLogOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, Device device, DateTime startDate, DateTime endDate)
        {
            // Set data.
            Operation = MainState.ReadingEventLog;

            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _repository = repository;
            DynamicFileDownload = true;
            _commandState = CommandState.SendingCommand;

            UserRequest = AsyncUserRequest.None;

            _commandDevice = device;

            _mode = EventLogMode.ByDate;
            _startDate = startDate;
            _endDate = endDate;
        }

        /// <summary>
        /// Constructor with mode ByNumberOfEvents
        /// </summary>
        /// <param name="repository">Repository to obtain the device.</param>
        /// <param name="comManager">The CommanManager to do the sends.</param>
        /// <param name="timeoutTimer">The timer for unexpected situations.</param>
        /// <param name="device">Device to be updated.</param>
        public ReadMultisenseEventLogOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, Device device, int numberEvents)
        {
            // Set data.
            Operation = MainState.ReadingEventLog;

            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _repository = repository;
            DynamicFileDownload = true;
            _commandState = CommandState.SendingCommand;

            UserRequest = AsyncUserRequest.None;

            _commandDevice = device;

            _mode = EventLogMode.ByEvents;
            _numberEvents = numberEvents;
        }

        /// <summary>
        /// Start the operation.
        /// It sends a request to the device with the address 0.
        /// </summary>
        public override void Start()
        {
            // Both sub-states are reset so that HandleMessageSent treats the first send as the
            // prepare request.
            _commandState = CommandState.SendingCommand;
            _fileState = FileReadState.Preparing;
            
            // Wait 15s according to DI-01632-MS-v3.pdf for the response.
            _timeoutTimer.Start(ResponseTimeout);
            // The 15 s timer covers the send, and HandleMessageSent replaces it with 20 s once the
            // prepare request is out.
            if (_mode == EventLogMode.ByDate)
            {
                _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreatePrepareEventLogPoll(_commandDevice.Address, _endDate, _startDate));
            }
            else if (_mode == EventLogMode.ByEvents)
            {
                _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreatePrepareEventLogPoll(_commandDevice.Address, _numberEvents));
            }
            else
            {
                // Null dates and no event count request the whole log.
                _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreatePrepareEventLogPoll(_commandDevice.Address, null, null));
            }
        }

        /// <summary>
        /// Cancels the operation
        /// </summary>
        public override void Cancel()
        {
            // This only sets a flag and sends nothing. The next response decides: while preparing,
            // the operation ends without a cancel poll, and while reading segments a cancel poll
            // is sent first.
            UserRequest = AsyncUserRequest.Aborting;
        }

        /// <summary>
        /// Handle the MessageSend command.
        /// It change the CommandState depending on the operation state a put the corresponding timer watch.
        /// </summary>
        /// <param name="message">The message SenseNET that was sent.</param>
        public override void HandleMessageSent(byte[] message)
        {
            switch (_fileState)
            {
                // In this state the operation is waiting for the response of the device. Enough time is given so that the device
                // can answer
                case FileReadState.Preparing:
                    _commandState = CommandState.WaitingForResponse;
                    _timeoutTimer.Stop();
                    // Preparing the log gets 20 s for the device's answer.
                    _timeoutTimer.Start(Timeouts.ReadEventLogResponse);
                    break;

                // Reading file status and aborting the transmission are the same to the timer and the Operation
                case FileReadState.ReadingSegments:
                case FileReadState.Cancelling:
                    _commandState = CommandState.WaitingForResponse;
                    _timeoutTimer.Stop();
                    // Each segment request and the cancel request get 300 s, replacing the 15 s
                    // started before the send.
                    _timeoutTimer.Start(Timeouts.ReadFileResponse);
                    break;

                default:
                    DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleMessageSent", "Unexpected message sent in reading multisense event Log operation.");
                    break;
            }
        }

        /// <summary>
        /// Handle timeout in a state if waiting for response
        /// </summary>
        public override void HandleTimeoutExpired()
        {
            // A timeout while sending or waiting ends the operation with
            // TimeoutRemoteModelException. In any other state it is only logged.
            switch (_commandState)
            {
                case CommandState.SendingCommand:
                case CommandState.WaitingForResponse:
                    _commandState = CommandState.Idle;
                    DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleTimeoutExpired", "Timeout in state: " + _commandState.ToString());
                    OnOperationFinished(this.Operation, new TimeoutRemoteModelException());
                    break;

                default:
                    DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleTimeoutExpired", "Unexpected timeout in reading multisense event log operation.");
                    break;
            }
        }

        /// <summary>
        /// Handle the event InputDataArrives from the CommunicationManager.
        /// It parses and validates the information.
        /// </summary>
        /// <param name="message">The data arrived.</param>
        public override void HandleMessageReceived(byte[] message, PCInterfaceProtocol.NACKErrorCode? nack)
        {
            try
            {
                if (nack != null)
                {
                    // Any NACK ends the operation. A SenseNET timeout becomes
                    // TimeoutRemoteModelException and every other code becomes
                    // ResponseProcessingRemoteModelException.
                    switch (nack)
                    {
                        case NACKErrorCode.SenseNETTimeout:
                            DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleMessageReceived", "NACK type received: SenseNET Timeout.");
                            _fileState = FileReadState.Idle;
                            _commandState = CommandState.Idle;
                            OnOperationFinished(this.Operation, new TimeoutRemoteModelException());
                            break;

                        default:
                            DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleMessageReceived", "NACK type received: " + nack.ToString());
                            _commandState = CommandState.Idle;
                            _fileState = FileReadState.Idle;
                            OnOperationFinished(this.Operation, new ResponseProcessingRemoteModelException());
                            break;
                    }
                }
                else
                {
                    switch (_fileState)
                    {
                        case FileReadState.Preparing:

                            if (CanProcessPrepareEventLogResponse(message))
                            {
                                // Segment 0 carries the file header, and data segments follow from
                                // 1.
                                _fileState = FileReadState.ReadingSegments;
                                _currentFileID = FileID.EventLog;
                                _currentFileSegment = 0;

                                // _currentFileNumSegments is only set when segment 0 is decoded,
                                // so this first report uses the value held before that.
                                CalculateReceptionProgressPercentage(_currentFileSegment, _currentFileNumSegments);
                                FileProgress = new FileProgressInfo(_currentFileSegment, _currentFileNumSegments, _currentFileID);
                                switch (UserRequest)
                                {
                                    // A cancel requested while preparing ends the operation with
                                    // no error and no cancel poll, since no segment transfer has
                                    // begun.
                                    case AsyncUserRequest.Aborting:
                                        DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "HandleMessageReceived", "Manual transmission aborted.");
                                        UserRequest = AsyncUserRequest.Aborted;
                                        OnOperationFinished(this.Operation, null);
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
                                DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleMessageReceived", "Error processing the message received.");
                                OnOperationFinished(this.Operation, new ResponseProcessingRemoteModelException());
                            }

                            break;

                        case FileReadState.ReadingSegments:

                            if (CanProcessReadFileSegmentResponse(message))
                            {
                                // Segments 0 to _currentFileNumSegments are all requested, so a
                                // file of 3 segments takes 4 replies (0, 1, 2, 3), and the reply
                                // to segment 3 finishes the operation.
                                if (_currentFileSegment < _currentFileNumSegments)
                                {
                                    _currentFileSegment++;

                                    switch (UserRequest)
                                    {
                                        case AsyncUserRequest.Aborting:
                                            DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "HandleMessageReceived", "Manual transmission aborted.");
                                            // An abort takes effect only after a valid segment
                                            // reply. Moving to Cancelling makes the device's
                                            // answer to the cancel poll end the operation.
                                            _fileState = FileReadState.Cancelling;
                                            CancelTransmisionFile();
                                            break;
                                        case AsyncUserRequest.None:
                                            // Progress uses the index of the segment now
                                            // requested, e.g. 2 of 3 after segment 1 has arrived.
                                            ReadNextFileSegment();
                                            CalculateReceptionProgressPercentage(_currentFileSegment, _currentFileNumSegments);
                                            FileProgress = new FileProgressInfo(_currentFileSegment, _currentFileNumSegments, _currentFileID);
                                            break;
                                    }
                                }
                                else
                                {
                                    // The log was already built segment by segment in
                                    // _commandDevice.DeviceEventLog, so nothing more is decoded
                                    // here.
                                    _commandState = CommandState.Idle;
                                    _fileState = FileReadState.Idle;
                                    OnOperationFinished(this.Operation, null);
                                }
                            }
                            // Background error is not validated, and, if correct message was received the operation is finished
                            else
                            {
                                _commandState = CommandState.Idle;
                                _fileState = FileReadState.Idle;
                                DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleMessageReceived", "Error processing message received.");
                                OnOperationFinished(this.Operation, new ResponseProcessingRemoteModelException());
                            }

                            break;

                        // In this state only the cancel response is processed because in other case the state manager exits this state without waiting
                        // The response (see CancelManualTransmissionOperation.HandleMessageReceived ).
                        // Error message can be processed before cancelling is called and the response is received here and would be a big mistake.
                        case FileReadState.Cancelling:
                            UserRequest = AsyncUserRequest.Aborted;
                            DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "HandleMessageReceived", "Manual transmission aborted.");
                            OnOperationFinished(this.Operation, null);
                            break;

                        default:
                            DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleMessageReceived", "Unexpected file state in response of reading multisense eventlog operation.");
                            break;
                    }
                }
            }
            catch (SenseNETProtocolException sNETprotocolException)
            {
                //An error ocurred during the processing of the response.
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, this.ToString(), "HandleMessageReceived", "SenseNETProtocolException catched in reading multisense Event Log response processing. Exception: " + sNETprotocolException.Message);
                _commandState = CommandState.Idle;
                OnOperationFinished(this.Operation, new ResponseProcessingRemoteModelException());
            }
            catch (CancelOfTransmissionFileException)
            {
                // The device replied with the cancel segment ID, so the transfer ended from the
                // device side. This is reported as CancelOfTransmissionFileException, not as
                // success.
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, this.ToString(), "HandleMessageReceived", "Transmission Canceled.");
                _commandState = CommandState.Idle;
                OnOperationFinished(this.Operation, new CancelOfTransmissionFileException());
            }
        }

        /// <summary>
        /// The prepare response is accepted only if it is valid, comes from this device's address
        /// and is a PrepareChartAndRecordEventLog message.
        /// </summary>
        private bool CanProcessPrepareEventLogResponse(byte[] message)
        {
            if (SenseNETProtocol.IsValidMsg(message) &&
               SenseNETProtocol.IsExpectedMsg(Command.PrepareChartAndRecordEventLog, _commandDevice.Address, message))
            {
                // The decoder fills in the error code, but only the returned bool decides.
                OperationResultErrorCode errorCode = OperationResultErrorCode.FatalError;
                return SenseNETMessageDecoding.DecodePrepareChartRecordEventLogResponse(message, ref errorCode);
            }
            else
                return false;
        }

        /// <summary>
        /// This method valids the message and converts the response in a file segment
        /// </summary>
        /// <param name="message">The message received</param>
        /// <returns>If the current response is valid</returns>
        private bool CanProcessReadFileSegmentResponse(byte[] message)
        {

            // A reply is accepted only if it is a valid GetFileSegment message from this device's
            // address that names the expected file and segment.
            if (SenseNETProtocol.IsValidMsg(message) &&
                SenseNETProtocol.IsExpectedMsg(Command.GetFileSegment, _commandDevice.Address, message))
            {
                FileID fileID;
                uint segmentID;

                // Segment 0 carries only file information (segment count, length and format) and
                // no events.
                if (_currentFileSegment == 0)
                {
                    double fileDuration = 0; // n/a for smart sensor commands
                    // Validate and copy file info data.
                    SenseNETMessageDecoding.DecodeFileSegment0Response(message, out fileID, out segmentID, out _currentFileNumSegments, out _currentFileLength, out _currentFileFormat, out fileDuration);
                    if ((fileID == _currentFileID) && (segmentID == _currentFileSegment))
                    {
                        // One characters is two bytes.
                        _currentFileData = new byte[2 * _currentFileLength];
                        // The buffer holds 2 * _currentFileLength bytes, e.g. 4096 for a length of
                        // 2048. Array.Copy below throws ArgumentException if the segments deliver
                        // more than that.
                        _currentStoredFileDataLength = 0;
                        return true;
                    }
                    else if (segmentID == CancelTransmissionId)
                    {
                        // A reply that carries the cancel segment ID instead of the expected one
                        // means the device cancelled the transfer.
                        throw new CancelOfTransmissionFileException();
                    }

                }
                else
                {
                    byte[] data;
                    data = SenseNETMessageDecoding.DecodeFileSegmentNResponse(message, out fileID, out segmentID);

                    if ((fileID == _currentFileID) && (segmentID == _currentFileSegment))
                    {
                        // The raw bytes are kept in _currentFileData and are also decoded into
                        // events below.
                        Array.Copy(data, 0, _currentFileData, _currentStoredFileDataLength, data.Length);
                        _currentStoredFileDataLength += data.Length;

                        // Segment 1 creates the log and replaces any earlier DeviceEventLog, and
                        // later segments append to it. _rest carries the bytes left undecoded from
                        // one segment into the decode of the next.
                        if (segmentID == 1)
                        {
                            if (!(CanCreateNewEventLog(message, out fileID, out segmentID, out _rest)))
                            {
                                // Error no file was created.
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }

                        // If this is not the first segment, add the events
                        else
                        {
                            // ADD EVENTS if it is not the first segment
                            if (!(CanAddEventLogMessages(message, out fileID, out segmentID, ref _rest)))
                            {
                                // Error no events were added.
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                    // Cancel the transmission file
                    else if (segmentID == CancelTransmissionId)
                    {
                        throw new CancelOfTransmissionFileException();
                    }
                }
            }
            // A reply for another file or segment, or not from this device, is rejected, and the
            // caller ends the operation with ResponseProcessingRemoteModelException.
            return false;
        }

        /// <summary>
        /// Reads the next segment in the current file
        /// </summary>
        private void ReadNextFileSegment()
        {
            _commandState = CommandState.SendingCommand;
            DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "ReadNextFileSegment", "Requesting segment " + _currentFileSegment);
            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateFileSegmentPoll(_commandDevice.Address, _currentFileID, _currentFileSegment));
            // The 15 s covers the send, and HandleMessageSent replaces it with the 300 s wait for
            // the reply.
            _timeoutTimer.Start(ResponseTimeout);
        }

        /// <summary>
        /// Cancel the transmission file
        /// </summary>
        private void CancelTransmisionFile()
        {
            _commandState = CommandState.SendingCommand;
            DebugTrace.WriteLine(DebugTrace.TraceType.Information, this.ToString(), "CancelTransmisionFile", "Requesting Cancel of transmission... ");
            // The cancel request is a segment poll whose segment ID is CancelTransmissionId.
            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateFileSegmentPoll(_commandDevice.Address, _currentFileID, CancelTransmissionId));
            _timeoutTimer.Start(ResponseTimeout);
        }

        /// <summary>
        /// Process a Log file segment and creates the new Log
        /// </summary>
        /// <param name="firstLogSegment">The first segment of te log file</param>
        /// <param name="fileID">Decoded file ID</param>
        /// <param name="segmentID">Decoded segment ID</param>
        /// <returns></returns>
        private bool CanCreateNewEventLog(byte[] firstLogSegment, out FileID fileID, out uint segmentID, out byte[] rest)
        {
            SenseNET.EventLog multisenseLog = null;
            // Decode the response with the right function
            multisenseLog = SenseNETMessageDecoding.DecodeELogFileSegment1Response(firstLogSegment, out fileID, out segmentID, out rest, _commandDevice.Address);
            // A null decode result stops the read, and no log is assigned.
            if (multisenseLog == null)
            {
                // Event log data is not decoded, and the operation doesn't continue
                return false;
            }
            // Convert the response in the correct object regarding multisense or other protocol.
            RemoteModel.Model.EventLog eventLog = SenseNETProtocolToModelConverter.ConvertMultisenseEventLog(multisenseLog);

            if (_commandDevice != null)
            {
                // Creates the object
                _commandDevice.DeviceEventLog = eventLog;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Process a Log file segment and add the events to the Log
        /// </summary>
        /// <param name="segment">The segment of te log file</param>
        /// <param name="fileID">Decoded file ID</param>
        /// <param name="segmentID">Decoded segment ID</param>
        /// <returns></returns>
        private bool CanAddEventLogMessages(byte[] segment, out FileID fileID, out uint segmentID, ref byte[] rest)
        {
            List<SenseNET.EventMsg> newEvents = null;
            // Decode the response with the right function
            newEvents = SenseNETMessageDecoding.DecodeELogFileSegmentNResponse(segment, out fileID, out segmentID, ref rest, _commandDevice.Address);
            if (newEvents == null)
            {
                // Event data is not decoded, and the operation doesn't continue
                return false;
            }

            if (_commandDevice != null)
            {
                // Adds the events to the Log
                foreach (SenseNET.EventMsg msg in newEvents)
                {
                    // Every decoded event must be a SenseNET.MultisenseEventMsg, or the cast
                    // throws InvalidCastException. DeviceEventLog must already exist from segment
                    // 1.
                    _commandDevice.DeviceEventLog.EventsCollection.Add(new Model.MultisenseEventMsg((SenseNET.MultisenseEventMsg)msg));
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Processes the data obtained from the file transfer.
        /// </summary>
        /// <returns>true if the file was correctly processed.</returns>
        private bool ProcessReceivedFile()
        {
            // Convert the device to the Model type.
            RemoteModel.Model.EventLog eventLog = SenseNETProtocolToModelConverter.ConvertMultisenseEventLog(SenseNETMessageDecoding.DecodeMultisenseEventLogFile(_currentFileData, _commandDevice.Address));

            if (_commandDevice != null)
            {
                _commandDevice.DeviceEventLog = eventLog;
                return true;
            }
            return false;
        }
        #endregion
    }
}
