using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Threading;
using Connection;
using DeviceStandIn;
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Core;
using DispatcherTimer = RemoteModel.Core.DispatcherTimer;
using RemoteCore = RemoteModel.Core.Core;

namespace RemoteModel.Tests
{
    /// <summary>
    /// Starts the device stand-in in-process on a free loopback port and joins the library as the
    /// program does: ConnectionFactory, ComManager with DispatcherTimers, Core and DeviceRepository.
    /// The timers tick, and the events come, on the creating thread while a wait pumps its dispatcher.
    /// Finished operations, connection changes and listen changes are recorded for bounded waits.
    /// </summary>
    public sealed class Harness : IDisposable
    {
        public const int AccessCode = 1234;
        public const int Wait = 10000;

        private readonly List<OperationFinishedEventArgs> _finished = new List<OperationFinishedEventArgs>();
        private readonly DispatcherTimer[] _timers = { new DispatcherTimer(), new DispatcherTimer(), new DispatcherTimer(), new DispatcherTimer() };

        public StandIn StandIn { get; private set; }
        public Bus Bus { get { return StandIn.Bus; } }
        public int Port { get { return StandIn.Port; } }
        public ComManager ComManager { get; private set; }
        /// <summary>The heartbeat timer ComManager was given; a test may shorten its period.</summary>
        public DispatcherTimer HeartbeatTimer { get; private set; }
        public RemoteCore Core { get; private set; }
        public DeviceRepository Repository { get; private set; }
        public List<ConnectionEventArgs> ConnectionChanges { get; private set; }
        public List<bool> ListenChanges { get; private set; }

        public Harness(BusKind kind, int accessCode = AccessCode)
        {
            StandIn = new StandIn(kind, accessCode);
            StandIn.Start(0);
            ConnectionChanges = new List<ConnectionEventArgs>();
            ListenChanges = new List<bool>();

            HeartbeatTimer = _timers[2];
            ComManager = new ComManager(new ConnectionFactory(), _timers[0], _timers[1], HeartbeatTimer);
            // Recorded before Core subscribes, so an event Core's handler throws on is still seen.
            ComManager.ConnectedChanged += (s, e) => ConnectionChanges.Add(e);
            ComManager.ListenSessionChanged += (s, e) => ListenChanges.Add(e.StartListen);
            Repository = new DeviceRepository();
            Core = new RemoteCore(ComManager, _timers[3], Repository);
            Core.OperationFinished += (s, e) => _finished.Add(e);
        }

        /// <summary>Telrovex over the Ethernet converter.</summary>
        public void ConnectConverter()
        {
            Core.ConnectEthernetConverter(IPAddress.Loopback, Port);
        }

        /// <summary>Multisense over Ethernet with the given access code.</summary>
        public void ConnectEthernet(int accessCode = AccessCode)
        {
            Core.ConnectEthernet(IPAddress.Loopback, Port, accessCode);
        }

        /// <summary>
        /// Pumps the calling thread's dispatcher, where the harness's timers tick, until the condition
        /// holds or the time is up.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = Wait)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            bool met = condition();
            if (met)
                return true;
            var frame = new DispatcherFrame();
            var check = new System.Windows.Threading.DispatcherTimer(TimeSpan.FromMilliseconds(20), DispatcherPriority.Normal,
                (s, e) => { if ((met = condition()) || DateTime.UtcNow > end) frame.Continue = false; }, Dispatcher.CurrentDispatcher);
            try
            {
                check.Start();
                Dispatcher.PushFrame(frame);
            }
            finally
            {
                check.Stop();
            }
            return met;
        }

        public bool WaitState(MainState state, int timeoutMs = Wait)
        {
            return WaitFor(() => Core.CurrentState == state, timeoutMs);
        }

        /// <summary>
        /// Waits for Core to report a finish of the given operation and takes it out of the record;
        /// null when none comes in time.
        /// </summary>
        public OperationFinishedEventArgs WaitFinished(MainState operation, int timeoutMs = Wait)
        {
            OperationFinishedEventArgs found = null;
            WaitFor(() =>
            {
                found = _finished.FirstOrDefault(e => e.Operation == operation);
                _finished.Remove(found);
                return found != null;
            }, timeoutMs);
            return found;
        }

        /// <summary>
        /// Connects and waits until Core is Idle (Multisense: after the initial sequence).
        /// </summary>
        public void ConnectAndWaitIdle()
        {
            if (Bus.Kind == BusKind.Multisense)
                ConnectEthernet();
            else
                ConnectConverter();
            if (!WaitState(MainState.Idle))
                throw new TimeoutException("Connect did not reach Idle; state " + Core.CurrentState);
        }

        public void Dispose()
        {
            if (Core.CurrentState != MainState.Disconnected)
            {
                Core.Disconnect();
                WaitState(MainState.Disconnected, 5000);
            }
            StandIn.Stop();
            // A timer the library left on would otherwise tick in a later test on this thread.
            foreach (DispatcherTimer timer in _timers)
                timer.Stop();
        }
    }
}
