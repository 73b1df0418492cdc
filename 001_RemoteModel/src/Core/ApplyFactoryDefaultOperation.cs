/*
 * Resets one display to factory settings, or sends the reset to address 0 when broadcast, by
 * sending a configuration-session poll and then reporting completion. Start arms the response
 * timer and sends the poll. No reply is awaited: the transport's message-sent callback stops the
 * timer, blocks for the factory-default wait and raises OperationFinished. When the target is a
 * MultisenseDisplay, the result also carries the default address and port to reconnect to. If the
 * timer expires first while still sending, the operation finishes with a timeout error.
 */
namespace RemoteModel.Core
{
    using Communications;
    using Helpers;
    using Model;
    using SenseNET;
    using System.Net;
    using System.Threading;

    public class ApplyFactoryDefaultOperation : BaseOperation
    {
        /// <summary>
        /// When true, Start addresses the poll to address 0 instead of the device's own address.
        /// </summary>
        private bool _isBroadcast;

        /// <summary>
        /// Address reported to listeners, together with DefaultTcpPort, after a display has been
        /// reset: the display's factory address unless set otherwise.
        /// </summary>
        public static IPAddress DefaultIpAddress { get; set; } = new IPAddress(new byte[] { 192, 168, 104, 140 });

        /// <summary>
        /// The display's factory TCP port unless set otherwise.
        /// </summary>
        public static int DefaultTcpPort { get; set; } = 2505;

        public ApplyFactoryDefaultOperation(IComManager comManager, ITimer timeoutTimer, Device device, bool isBroadCast)
        {
            Operation = MainState.StartingFactoryDefault;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _commandState = CommandState.SendingCommand;
            _commandDevice = device;
            _isBroadcast = isBroadCast;
        }

        public override void Start()
        {
            // The timer covers only the send; HandleMessageSent stops it once the poll has left
            // the PC.
            this._timeoutTimer.Start(ResponseTimeout);
            if (this._isBroadcast)
            {
                this._comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateConfigurationSessionPoll(0, ConfigurationSessionOperation.ApplyFactoryDefault));
            }
            else
            {
                this._comManager.SendSenseNETMessage(SenseNETMessageEncoding.CreateConfigurationSessionPoll(this._commandDevice.Address, ConfigurationSessionOperation.ApplyFactoryDefault));
            }
        }

        public override void HandleMessageSent(byte[] message)
        {
            if (_commandState == CommandState.SendingCommand)
            {
                // Stopped before the sleep so the timer cannot expire and report a timeout while
                // the display is being given time to reset.
                _timeoutTimer.Stop();

                // we are waiting to give times to the display to appplly the factory default, then we will return
                Thread.Sleep(Timeouts.FactoryDefault);

                // Only a MultisenseDisplay result carries DefaultIpAddress and DefaultTcpPort,
                // through the overload that marks the result successful with a null error list.
                if (_commandDevice is MultisenseDisplay)
                {
                    OnOperationFinished(Operation, null, DefaultIpAddress, DefaultTcpPort);
                }
                else
                {
                    OnOperationFinished(Operation);
                }
            }
            else
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleMessageSent", "Unexpected message sent in FastLearn Operation.");
            }
        }

        public override void HandleTimeoutExpired()
        {
            if (_commandState == CommandState.SendingCommand)
            {
                // Moving to Idle first makes any later expiry fall into the trace branch instead
                // of finishing a second time.
                _commandState = CommandState.Idle;
                OnOperationFinished(Operation, new Exceptions.TimeoutRemoteModelException());
            }
            else
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), "HandleTimeoutExpired", "Unexpected timeout in FastLearn Operation.");
            }
        }
    }
}
