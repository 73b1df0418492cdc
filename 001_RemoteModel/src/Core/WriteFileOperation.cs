/*
 * Uploads a local file to a display device in fixed-size segments and then waits for the device to
 * process it. Segment 0 announces the file ID, segment count and byte length, and each
 * acknowledged segment leads to the next until the last one, after which a wait-for-processing
 * poll is sent. The communication manager drives everything through HandleMessageSent,
 * HandleMessageReceived and HandleTimeoutExpired, which share the byte cursor, segment counter,
 * write state and last file error. Cancel only records a request, which is acted on when the next
 * segment acknowledgement arrives by sending a cancel poll instead of more data.
 */
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Exceptions;
using RemoteModel.Helpers;
using RemoteModel.Model;
using SenseNET;
using System;
using System.IO;

namespace RemoteModel.Core
{
    public class WriteFileOperation : BaseOperation
    {
        /// <summary>
        /// Payload size of every data segment except the last, which carries the remainder.
        /// </summary>
        private const int MaxFileBytesInASegment = 384;
        private const int CancelTransmissionId = 0xFFFF;

        /// <summary>
        /// Next byte of the file to send; it advances by the length of each segment built.
        /// </summary>
        private int _currentFileByteIndex;
        private byte[] _fileBytes;
        /// <summary>
        /// Number of the segment most recently sent; 0 is the header segment sent by Start, and
        /// data segments use 1 through the total.
        /// </summary>
        private ushort _currentSegmentID;
        /// <summary>
        /// Number of data segments, set by GetFileContent in the constructor.
        /// </summary>
        private ushort _totalNumberOfSegments;
        private FileID _currentFileID;
        private FileWriteState _fileState;
        /// <summary>
        /// Last error code decoded from a device reply; the failure message includes it only when
        /// it differs from NotOK.
        /// </summary>
        private FileErrorCode _fileError;

        public WriteFileOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, MultisenseDisplay device, string filePath, FileID fileID)
        {
            Operation = MainState.WritingFile;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _repository = repository;
            _commandState = CommandState.SendingCommand;
            _commandDevice = device;
            _fileState = FileWriteState.Idle;
            _currentFileByteIndex = 0;
            _currentSegmentID = 0;
            GetFileContent(filePath);
            _currentFileID = fileID;
        }

        /// <summary>
        /// Segment 0 carries only the segment count and total byte length, and no file data.
        /// </summary>
        public override void Start()
        {
            _timeoutTimer.Start(ResponseTimeout);
            _fileState = FileWriteState.WritingSegments;
            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateWriteFileSegment0Poll(_commandDevice.Address, _currentFileID, (int)_totalNumberOfSegments,
                                                                                                _fileBytes.Length, 0));
        }

        /// <summary>
        /// Only marks the request; nothing is sent until the next segment acknowledgement is
        /// handled.
        /// </summary>
        public override void Cancel()
        {
            UserRequest = AsyncUserRequest.Aborting;
        }

        /// <summary>
        /// After each send, the timer is replaced with the write-specific reply timeout, so the
        /// shorter ResponseTimeout covers only the send itself.
        /// </summary>
        public override void HandleMessageSent(byte[] message)
        {
            if (_commandState == CommandState.SendingCommand)
            {
                _commandState = CommandState.WaitingForResponse;
                _timeoutTimer.Stop();
                _timeoutTimer.Start(Timeouts.WriteFileResponse);
                return;
            }

            DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), nameof(HandleMessageSent), "Unexpected message sent in write file operation.");
        }

        /// <summary>
        /// A timeout ends the operation only while a command is in flight; afterwards it is just
        /// logged.
        /// </summary>
        public override void HandleTimeoutExpired()
        {
            if (_commandState == CommandState.SendingCommand ||
               _commandState == CommandState.WaitingForResponse)
            {
                _commandState = CommandState.Idle;
                OnOperationFinished(Operation, new TimeoutRemoteModelException("Timeout writing file: " + _currentFileID.ToString()));
                return;
            }

            DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), nameof(HandleTimeoutExpired), "Unexpected timeout in write file operation.");
        }

        public override void HandleMessageReceived(byte[] message, PCInterfaceProtocol.NACKErrorCode? nack)
        {
            try
            {
                // A NACK ends the operation with the exception chosen by its code and leaves the
                // write state unchanged.
                if (nack != null)
                {
                    switch (nack)
                    {
                        case PCInterfaceProtocol.NACKErrorCode.SessionException:
                            OnOperationFinished(Operation, new ConnectingRemoteModelException(
                                                               ConnectingRemoteModelException.ErrorType.SessionException,
                                                               "The communication between the PC and the device can not be established."));
                            break;
                        case PCInterfaceProtocol.NACKErrorCode.EOTWaitingTimeout:
                            OnOperationFinished(Operation, new TimeoutRemoteModelException("Timeout writing file: " + _currentFileID.ToString()));
                            break;
                        default:
                            OnOperationFinished(Operation, new ResponseProcessingRemoteModelException("Writing file: " + _currentFileID.ToString()));
                            break;
                    }
                    return;
                }

                switch (_fileState)
                {
                    case FileWriteState.WritingSegments:

                        if (CanProcessWriteFileSegmentResponse(message))
                        {
                            // With 3 data segments, acknowledgements of segments 0, 1 and 2 each
                            // lead to sending the next one, and the acknowledgement of segment 3
                            // moves on to the processing wait.
                            if (_currentSegmentID < _totalNumberOfSegments)
                            {
                                _currentSegmentID++;
                                // An abort request is noticed only here, so a request made after
                                // the last segment has been acknowledged is not acted on by this
                                // code.
                                switch(UserRequest)
                                {
                                    case AsyncUserRequest.Aborting:
                                        DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), nameof(HandleMessageReceived), "Manual transmission aborted.");
                                        _fileState = FileWriteState.Cancelling;
                                        CancelTransmisionFile();
                                        break;
                                    case AsyncUserRequest.None:
                                        WriteNextFileSegment();
                                        DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), nameof(HandleMessageReceived), "Write file segment " + _currentSegmentID + "/" + _totalNumberOfSegments);
                                        CalculateReceptionProgressPercentage(_currentSegmentID, _totalNumberOfSegments);
                                        // Exposes the count sent so far against the total for
                                        // progress display.
                                        FileProgress = new FileProgressInfo((uint)_currentSegmentID, _totalNumberOfSegments, _currentFileID);
                                        break;
                                }
                            }
                            else
                            {
                                // All segments are acknowledged, so the device is now asked to
                                // report when it has processed the file.
                                _commandState = CommandState.SendingCommand;
                                _fileState = FileWriteState.FileProcessing;
                                DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), nameof(HandleMessageReceived), "Starting the request to process the sent file.");
                                _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateWaitFileProcessedPoll(_commandDevice.Address, _currentFileID));
                                _timeoutTimer.Start(ResponseTimeout);
                            }
                        }
                        else
                        {
                            // A rejected or undecodable acknowledgement stops the upload with no
                            // retry.
                            _commandState = CommandState.Idle;
                            _fileState = FileWriteState.Idle;
                            DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), nameof(HandleMessageReceived), "Error processing message received.");

                            if (_fileError != FileErrorCode.NotOK)
                                OnOperationFinished(Operation, new ResponseProcessingRemoteModelException("Writing file: " + _currentFileID.ToString() + "\nFile Error: " + _fileError.ToString()));
                            else
                                OnOperationFinished(Operation, new ResponseProcessingRemoteModelException("Writing file: " + _currentFileID.ToString()));
                        }
                        break;
                    // Any reply to the cancel poll, whatever its content, ends the operation
                    // without an error.
                    case FileWriteState.Cancelling:
                        UserRequest = AsyncUserRequest.Aborted;
                        DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), nameof(HandleMessageReceived), "Manual transmission aborted.");
                        OnOperationFinished(Operation);
                        break;
                    // Success requires a valid WAIT_FILE_PROCESSED reply that the decoder accepts.
                    case FileWriteState.FileProcessing:
                        _commandState = CommandState.Idle;
                        _fileState = FileWriteState.Idle;
                        if (CanProcessWaitFileProcessedResponse(message))
                            OnOperationFinished(Operation);
                        else
                            OnOperationFinished(Operation, new ResponseProcessingRemoteModelException("Writing file: " + _currentFileID.ToString()));
                        break;
                    default:
                        DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), nameof(HandleMessageReceived), "Unexpected file state in response of writing multisense file operation.");
                        break;
                }
            }
            catch (SenseNETProtocolException snpex)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, ToString(), nameof(HandleMessageReceived), "SenseNETProtocolException catched in write file response processing. Exception: " + snpex.Message);
                OnOperationFinished(Operation, new ResponseProcessingRemoteModelException("Writing file: " + _currentFileID.ToString()));
            }
        }

        #region Private Methods

        /// <summary>
        /// Gives true only when the reply is a valid WRITE_FILE reply for this device and the
        /// decoder reports success.
        /// </summary>
        private bool CanProcessWriteFileSegmentResponse(byte[] message)
        {
            DebugTrace.WriteLine(DebugTrace.TraceType.Exception, ToString(), nameof(CanProcessWriteFileSegmentResponse), "Processing response...");
            if (SenseNETProtocol.IsValidMsg(message) && SenseNETProtocol.IsExpectedMsg(Command.WRITE_FILE, _commandDevice.Address, message))
            {
                _fileError = FileErrorCode.NotOK;
                return SenseNETMessageDecoding.DecodeWriteFileResponse(message, out _fileError);
            }

            return false;
        }

        private bool CanProcessWaitFileProcessedResponse(byte[] message)
        {
            DebugTrace.WriteLine(DebugTrace.TraceType.Exception, ToString(), nameof(CanProcessWaitFileProcessedResponse), "Processing response...");
            if (SenseNETProtocol.IsValidMsg(message) && SenseNETProtocol.IsExpectedMsg(Command.WAIT_FILE_PROCESSED, _commandDevice.Address, message))
            {
                // Reset before decoding so that a rejected reply falls back to the generic
                // message.
                _fileError = FileErrorCode.NotOK;
                return SenseNETMessageDecoding.DecodeWaitFileProcessedResponse(message, out _fileError);
            }

            return false;
        }

        /// <summary>
        /// Copies the next slice of the file from the cursor, sends it under the current segment
        /// number and arms the reply timer.
        /// </summary>
        private void WriteNextFileSegment()
        {
            DebugTrace.WriteLine(DebugTrace.TraceType.Exception, ToString(), nameof(WriteNextFileSegment), "Preparing bytes to write...");
            byte[] bytesToWrite = null;
            int i = 0;
            _commandState = CommandState.SendingCommand;

            // Choose the array with the correct dimension.
            if (_currentSegmentID != _totalNumberOfSegments)
            {
                // Every segment other than the last takes exactly 384 bytes.
                bytesToWrite = new byte[MaxFileBytesInASegment];

                for (int j = _currentFileByteIndex; i < MaxFileBytesInASegment; j++)
                {
                    bytesToWrite[i++] = _fileBytes[j];
                    _currentFileByteIndex++;
                }
            }
            else
            {
                // For a 1000-byte file the last segment starts at byte 768 and takes the remaining
                // 232 bytes.
                bytesToWrite = new byte[_fileBytes.Length - _currentFileByteIndex];
                for (int j = _currentFileByteIndex; j < _fileBytes.Length; j++)
                {
                    bytesToWrite[i++] = _fileBytes[j];
                    _currentFileByteIndex++;
                }
            }
            
            DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), nameof(WriteNextFileSegment), "Writing segment " + _currentSegmentID);
            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateWriteFileSegmentNPoll(_commandDevice.Address, _currentFileID, _currentSegmentID, bytesToWrite));
            _timeoutTimer.Start(ResponseTimeout);
        }

        /// <summary>
        /// Sends the cancel poll under the same file ID; the reply is handled in the Cancelling
        /// state.
        /// </summary>
        private void CancelTransmisionFile()
        {
            _commandState = CommandState.SendingCommand;
            DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), nameof(CancelTransmisionFile), "Requesting Cancel of transmission... ");
            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateWriteFileCancelTxPoll(_commandDevice.Address, _currentFileID));
            _timeoutTimer.Start(ResponseTimeout);
        }

        /// <summary>
        /// Throws RemoteModelException from the constructor if the path does not exist, so the
        /// operation cannot be created without a readable file.
        /// </summary>
        private void GetFileContent(string filePath)
        {
            if (!File.Exists(filePath))
                throw new RemoteModelException("The file path " + filePath + " does not exist.");
            _fileBytes = File.ReadAllBytes(filePath);
            // Rounds up: 1000 bytes give 1000 / 384 = 2 with a remainder of 232, so 3 segments,
            // while 768 bytes give exactly 2.
            if (_fileBytes.Length % MaxFileBytesInASegment != 0)
                _totalNumberOfSegments = (ushort)((_fileBytes.Length / MaxFileBytesInASegment) + 1);
            else
                _totalNumberOfSegments = (ushort)(_fileBytes.Length / MaxFileBytesInASegment);
        }

        #endregion
    }
}
