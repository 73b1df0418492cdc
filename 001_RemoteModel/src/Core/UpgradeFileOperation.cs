/*
 * Drives a file upgrade on a display device as a poll loop: Start sends the first upgrade poll and
 * arms the response timer, and each decoded reply either ends the operation or sends another poll.
 * The communication manager calls back into HandleMessageSent, HandleMessageReceived and
 * HandleTimeoutExpired, and these share the command state, the upgrade state and the last decoded
 * status, progress and error. A reply reporting progress re-arms the timer and polls again, Done
 * finishes without an error, and an idle status, a NACK, an undecodable reply or a protocol
 * exception ends it with an exception.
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
    /// <summary>
    /// Moves through its states only from the communication manager's callbacks, so the order
    /// Start, message sent, message received is what keeps the command state consistent.
    /// </summary>
    public class UpgradeFileOperation : BaseOperation
    {
        /// <summary>
        /// Identifies the file in every poll and in each error text.
        /// </summary>
        private FileID _currentFileID;
        /// <summary>
        /// Filled by CanProcessUpgradeFileResponse from the latest reply and read right after it to
        /// pick the next step.
        /// </summary>
        private UpgradeStatusCode _currentStatus;
        /// <summary>
        /// Nullable because it is only meaningful once a reply has been decoded.
        /// </summary>
        private UpgradeErrorCode? _upgradeError;
        /// <summary>
        /// Device-reported progress, passed on as a value out of 100.
        /// </summary>
        private int? _progress;
        /// <summary>
        /// Only Starting and Upgrading accept replies; any other state just logs.
        /// </summary>
        private FileUpgradeState _upgradeState;

        public UpgradeFileOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, MultisenseDisplay device, FileID fileID)
        {
            Operation = MainState.UpgradingFile;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _repository = repository;
            _currentFileID = fileID;
            _commandState = CommandState.SendingCommand;
            _commandDevice = device;
            _upgradeState = FileUpgradeState.Idle;
        }

        /// <summary>
        /// The first poll passes true as its last argument, while every later poll in the
        /// in-progress loop passes false.
        /// </summary>
        public override void Start()
        {
            _timeoutTimer.Start(ResponseTimeout);
            _upgradeState = FileUpgradeState.Starting;
            _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateUpgradeFilePoll(_commandDevice.Address, _currentFileID, true));
        }

        /// <summary>
        /// Moves from sending to waiting for a reply; a send event in any other command state is
        /// only logged.
        /// </summary>
        public override void HandleMessageSent(byte[] message)
        {
            if (_commandState == CommandState.SendingCommand)
            {
                _commandState = CommandState.WaitingForResponse;
                return;
            }

            DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), nameof(HandleMessageSent), "Unexpected message sent in upgrade file operation.");
        }

        /// <summary>
        /// A timeout counts as a failure only while a poll is outstanding, and it sets the command
        /// state to Idle first so a later event is only logged rather than finishing the operation
        /// twice.
        /// </summary>
        public override void HandleTimeoutExpired()
        {
            if (_commandState == CommandState.SendingCommand ||
               _commandState == CommandState.WaitingForResponse)
            {
                _commandState = CommandState.Idle;
                OnOperationFinished(Operation, new TimeoutRemoteModelException("Timeout upgrading file " + _currentFileID.ToString()));
                return;
            }

            DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), nameof(HandleTimeoutExpired), "Unexpected timeout in upgrade file operation.");
        }

        public override void HandleMessageReceived(byte[] message, PCInterfaceProtocol.NACKErrorCode? nack)
        {
            try
            {
                // A NACK from the PC interface ends the operation before the payload is looked at,
                // with the exception type chosen by the NACK code.
                if (nack != null)
                {
                    _commandState = CommandState.Idle;
                    switch (nack)
                    {
                        case PCInterfaceProtocol.NACKErrorCode.SessionException:
                            OnOperationFinished(Operation, new ConnectingRemoteModelException(
                                                               ConnectingRemoteModelException.ErrorType.SessionException,
                                                               "The communication between the PC and the device can not be established."));
                            break;
                        case PCInterfaceProtocol.NACKErrorCode.EOTWaitingTimeout:
                            OnOperationFinished(Operation, new TimeoutRemoteModelException("Timeout upgrading file " + _currentFileID.ToString()));
                            break;
                        default:
                            OnOperationFinished(Operation, new ResponseProcessingRemoteModelException("Upgrading file " + _currentFileID.ToString()));
                            break;
                    }
                    return;
                }

                switch (_upgradeState)
                {
                    case FileUpgradeState.Starting:
                    case FileUpgradeState.Upgrading:
                        if (CanProcessUpgradeFileResponse(message))
                            switch (_currentStatus)
                            {
                                case UpgradeStatusCode.Idle:
                                    _commandState = CommandState.Idle;
                                    _upgradeState = FileUpgradeState.Idle;
                                    // An idle status means the device stopped without completing;
                                    // the error code is added to the message unless it equals
                                    // Failed.
                                    if (_upgradeError == UpgradeErrorCode.Failed)
                                        OnOperationFinished(Operation, new ResponseProcessingRemoteModelException("Upgrading file " + _currentFileID.ToString()));
                                    else
                                        OnOperationFinished(Operation, new ResponseProcessingRemoteModelException("Upgrading file " + _currentFileID.ToString() + "\nUpgrade Error: " + _upgradeError.ToString()));
                                    break;
                                case UpgradeStatusCode.InProgress:
                                    // With a progress of 40, for example, the percentage helper
                                    // gets 40 of 100.
                                    CalculateReceptionProgressPercentage((int)_progress, 100);
                                    DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), " HandleMessageReceived ", " Upgrade file in progress " + _progress);
                                    // Re-arming the timer before the next poll keeps a long
                                    // upgrade alive as long as the device answers each poll in
                                    // time.
                                    _timeoutTimer.Start(ResponseTimeout);
                                    _upgradeState = FileUpgradeState.Starting;
                                    _commandState = CommandState.SendingCommand;
                                    _comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateUpgradeFilePoll(_commandDevice.Address, _currentFileID, false));
                                    break;
                                case UpgradeStatusCode.Done:
                                    _commandState = CommandState.Idle;
                                    _upgradeState = FileUpgradeState.Idle;
                                    OnOperationFinished(Operation);
                                    break;
                            }
                        else
                        {
                            // A reply that is not a valid upgrade reply from this device's address
                            // ends the operation with a processing error.
                            _commandState = CommandState.Idle;
                            _upgradeState = FileUpgradeState.Idle;
                            OnOperationFinished(Operation, new ResponseProcessingRemoteModelException("Upgrading file " + _currentFileID.ToString()));
                        }
                        break;
                    default:
                        DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), nameof(HandleMessageReceived), "Unexpected file state in response of upgradin modulaser file operation.");
                        break;
                }
            }
            catch (SenseNETProtocolException snpex)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, ToString(), nameof(HandleMessageReceived), "SenseNETProtocolException catched in upgrade file response processing. Exception: " + snpex.Message);
                // Any protocol decoding failure ends the operation the same way as a reply that
                // could not be used.
                _commandState = CommandState.Idle;
                OnOperationFinished(Operation, new ResponseProcessingRemoteModelException("Upgrading file " + _currentFileID.ToString()));
            }
        }

        /// <summary>
        /// Returns true only for a valid UPGRADE_FILE reply from this device, after decoding its
        /// status, progress and error into the shared fields.
        /// </summary>
        private bool CanProcessUpgradeFileResponse(byte[] message)
        {
            if (SenseNETProtocol.IsValidMsg(message) && SenseNETProtocol.IsExpectedMsg(Command.UPGRADE_FILE, _commandDevice.Address, message))
            {
                _upgradeError = UpgradeErrorCode.Failed;
                SenseNETMessageDecoding.DecodeUpgradeFileResponse(message, out _currentStatus, out _progress, out _upgradeError);
                return true;
            }

            return false;
        }
    }
}
