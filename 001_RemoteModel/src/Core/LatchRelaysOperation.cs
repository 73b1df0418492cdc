/*
 * Reads the relay flags from the device's TelrovexDetectorSettings and converts them to the
 * protocol's relay set. Start sends them in one latch poll. The send confirmation ends the
 * operation without an error, and a timeout before it ends the operation with
 * TimeoutRemoteModelException. The command state starts as SendingCommand in the constructor, and
 * the handlers act only while it still holds.
 */
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Exceptions;
using RemoteModel.Helpers;
using RemoteModel.Model;

namespace RemoteModel.Core
{
    /// <summary>
    /// Latches the relays of a Telrovex detector as its settings' Relays flags say (a set flag
    /// latches that relay on). The operation completes as soon as the poll has been sent; no
    /// reply is awaited.
    /// </summary>
    public class LatchRelaysOperation : BaseOperation
    {
        #region Constructor

        public LatchRelaysOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, Device device)
        {
            Operation = MainState.LatchingRelays;
            _repository = repository;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _commandState = CommandState.SendingCommand;
            _commandDevice = device;
            // The address is a byte copied here, so the poll goes to the address the device had
            // when the operation was built.
            _commandAddress = device.Address;
        }

        #endregion

        public override void Start()
        {
            // The cast throws InvalidCastException when the settings are not
            // TelrovexDetectorSettings, before the timer starts or anything is sent.
            SenseNET.DeviceRelays relays = ModelToSenseNETProtocolConverter.ConvertRelays(((TelrovexDetectorSettings)_commandDevice.Settings).Relays);
            // The timer covers only the send; HandleMessageSent stops it.
            _timeoutTimer.Start(ResponseTimeout);
            _comManager.SendSenseNETMessage(_commandSent = SenseNET.SenseNETMessageEncoding.CreateLatchRelaysPoll(_commandAddress, relays));
        }

        public override void HandleMessageSent(byte[] message)
        {
            if (_commandState == CommandState.SendingCommand)
            {
                _timeoutTimer.Stop();
                OnOperationFinished(Operation);
            }
            else
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageSent", "Unexpected message sent in LatchRelays operation.");
        }

        public override void HandleTimeoutExpired()
        {
            if (_commandState == CommandState.SendingCommand)
            {
                // Idle here makes a second timeout only log rather than finish twice.
                _commandState = CommandState.Idle;
                OnOperationFinished(Operation, new TimeoutRemoteModelException());
            }
            else
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleTimeoutExpired", "Unexpected timeout in LatchRelays operation.");
        }
    }
}
