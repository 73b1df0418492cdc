/*
 * Checks how Core opens, keeps and loses links to a simulated bus over Ethernet, the converter and
 * a serial pty. Each test opens a Harness for one bus kind and calls a connect or disconnect. It
 * waits for the Connecting, Disconnecting or Disconnected completion and checks that completion's
 * error type. It then checks Core.CurrentState, ComManager.IsConnected and the simulated side's
 * SessionOpen. ConnectionChanges records each session change Core reports, so its count shows
 * whether anything was sent after a failure. Timed waits of WaitFor with a condition that is
 * always false serve as plain delays during which nothing more may happen.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DeviceStandIn;
using PCInterfaceProtocol;
using RemoteModel.Core;
using RemoteModel.Exceptions;
using SenseNET;
using Xunit;

namespace RemoteModel.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void TelrovexConverterConnectsAndDisconnects()
        {
            using (var h = new Harness(BusKind.Telrovex))
            {
                h.ConnectConverter();
                var connected = h.WaitFinished(MainState.Connecting);
                Assert.NotNull(connected);
                Assert.Null(connected.Error);
                // After a successful connect, Core is already Idle, with no further wait needed.
                Assert.Equal(MainState.Idle, h.Core.CurrentState);

                h.Core.Disconnect();
                var disconnected = h.WaitFinished(MainState.Disconnecting);
                Assert.NotNull(disconnected);
                Assert.Null(disconnected.Error);
                Assert.Equal(MainState.Disconnected, h.Core.CurrentState);
                // A disconnect also closes the communication manager's link, not only Core's
                // state.
                Assert.False(h.ComManager.IsConnected);
            }
        }

        [Fact]
        public void MultisenseSessionOpensWithDisplayAndCloses()
        {
            using (var h = new Harness(BusKind.Multisense))
            {
                h.ConnectAndWaitIdle();
                // Single fails the test unless exactly one connection change was reported,
                // carrying the display's address and type.
                var session = h.ConnectionChanges.Single();
                Assert.Equal(h.Bus.Head.Address, session.DisplayAddress);
                Assert.Equal((byte)h.Bus.Head.Type, session.DisplayType);
                Assert.True(h.StandIn.SessionOpen);

                h.Core.Disconnect();
                var disconnected = h.WaitFinished(MainState.Disconnecting);
                Assert.NotNull(disconnected);
                Assert.Null(disconnected.Error);
                Assert.Equal(MainState.Disconnected, h.Core.CurrentState);
                // The session closes on the simulated side asynchronously, so the test waits for
                // it instead of reading it once.
                Assert.True(Harness.WaitFor(() => !h.StandIn.SessionOpen));
            }
        }

        [Fact]
        public void WrongAccessCodeEndsConnectAndClosesSessionWithoutLinkError()
        {
            using (var h = new Harness(BusKind.Multisense))
            {
                // An access code one off from Harness.AccessCode is rejected in the response,
                // which gives a processing error rather than a link error.
                h.ConnectEthernet(Harness.AccessCode + 1);
                var failed = h.WaitFinished(MainState.Connecting);
                Assert.NotNull(failed);
                Assert.IsType<ResponseProcessingRemoteModelException>(failed.Error);
                Assert.True(Harness.WaitFor(() => h.ConnectionChanges.Count >= 2));
                // A half-second delay lets any third connection change arrive before the count is
                // checked.
                Harness.WaitFor(() => false, 500);

                // The close ACK arrives with no operation and no error; Core takes it quietly.
                Assert.Equal(2, h.ConnectionChanges.Count);
                Assert.Null(h.ConnectionChanges[1].Error);
                Assert.False(h.StandIn.SessionOpen);
                Assert.Equal(MainState.Disconnected, h.Core.CurrentState);
            }
        }

        [Fact]
        public void DisplaySilentInInitialSequenceEndsConnectWithTimeoutAndLetsGoOfItsSession()
        {
            // Each command gets a fresh Harness. A display that is silent in either step of the
            // initial sequence must end the connect the same way.
            foreach (SenseNET.Command silent in new[] { SenseNET.Command.GetProgrammableFunction, SenseNET.Command.READ_NETWORK_MAPS })
            {
                using (var h = new Harness(BusKind.Multisense))
                {
                    var answer = h.Bus.Handlers[silent];
                    // A handler that returns null makes the display give no answer to that
                    // command.
                    h.Bus.Handlers[silent] = (d, poll) => null;
                    h.ConnectEthernet();
                    // The 20 s wait leaves room for the connect's own timeout to end the
                    // operation.
                    var failed = h.WaitFinished(MainState.Connecting, 20000);
                    Assert.NotNull(failed);
                    Assert.IsType<TimeoutRemoteModelException>(failed.Error);
                    Assert.Equal(MainState.Disconnected, h.Core.CurrentState);
                    Assert.True(Harness.WaitFor(() => !h.ComManager.IsConnected));
                    Assert.False(h.StandIn.SessionOpen);

                    // The display answers again: a new connect gets it.
                    h.Bus.Handlers[silent] = answer;
                    // Reconnecting after the handler is restored shows that the failed attempt
                    // left no session or link behind.
                    h.ConnectAndWaitIdle();
                    Assert.NotNull(h.Repository.GetDevice(h.Bus.Head.Address));
                }
            }
        }

        [Fact]
        public void MultisenseListenStartsAndStops()
        {
            using (var h = new Harness(BusKind.Multisense))
            {
                h.ConnectAndWaitIdle();

                h.Core.StartListenSenseNETBus();
                var started = h.WaitFinished(MainState.Listening);
                Assert.NotNull(started);
                Assert.Null(started.Error);
                Assert.True(h.Bus.Listening);
                // The detector's short responses heard on the bus follow its state.
                lock (h.Bus)
                    h.Bus.Find(4).Faults = FaultFlags.FilterExpired;
                Assert.True(Harness.WaitFor(() => h.Repository.GetDevice(4).ExtendedStatus.FaultStatus == FaultFlags.FilterExpired));

                h.Core.StopListenSenseNETBus();
                var stopped = h.WaitFinished(MainState.StoppingListen);
                Assert.NotNull(stopped);
                Assert.Null(stopped.Error);
                Assert.False(h.Bus.Listening);
                // Exactly one start and one stop notification, in that order.
                Assert.Equal(new[] { true, false }, h.ListenChanges);
                Assert.Equal(MainState.Idle, h.Core.CurrentState);
            }
        }

        [Fact]
        public void LostLinkEndsInDisconnectedWithCommunicationError()
        {
            using (var h = new Harness(BusKind.Multisense))
            {
                // A short period shows several heartbeats; the program's own period is put back
                // before the unanswered one runs out, so that no later heartbeat restarts its wait.
                int period = h.HeartbeatTimer.Interval;
                h.HeartbeatTimer.Interval = 300;
                h.ConnectAndWaitIdle();
                int heartbeats = 0, acks = 0;
                // Heartbeats are counted as PCI messages sent and acknowledgements as PCI messages
                // received, so three acks show the link staying up over several periods.
                h.ComManager.PCIMessageSent += (s, e) => { if (PCIProtocol.MsgTypeReceived(e.Message) == PCInterfaceProtocol.Command.Heartbeat) heartbeats++; };
                h.ComManager.PCIMessageReceived += (s, e) => { if (PCIProtocol.MsgTypeReceived(e.Message) == PCInterfaceProtocol.Command.Acknoledge) acks++; };
                Assert.True(Harness.WaitFor(() => acks >= 3));
                Assert.Equal(MainState.Idle, h.Core.CurrentState);
                Assert.Single(h.ConnectionChanges);

                h.StandIn.IgnoreHeartbeats = true;
                int answered = heartbeats;
                // Waiting for two heartbeats past the count when answering stopped means at least
                // one was sent that will get no answer.
                Assert.True(Harness.WaitFor(() => heartbeats > answered + 1));
                h.HeartbeatTimer.Interval = period;
                // The lost link ends as a Disconnected completion with a communication error, even
                // though no operation was running.
                var lost = h.WaitFinished(MainState.Disconnected);
                Assert.NotNull(lost);
                Assert.IsType<CommunicationRemoteModelException>(lost.Error);
                Assert.Equal(MainState.Disconnected, h.Core.CurrentState);
                Assert.True(Harness.WaitFor(() => !h.StandIn.SessionOpen));
            }
            using (var h = new Harness(BusKind.Telrovex))
            {
                h.ConnectAndWaitIdle();
                // Stopping the simulated endpoint drops the Telrovex link, which must be noticed
                // within 2 s.
                h.StandIn.Stop();
                var lost = h.WaitFinished(MainState.Disconnected, 2000);
                Assert.NotNull(lost);
                Assert.IsType<CommunicationRemoteModelException>(lost.Error);
                Assert.False(h.ComManager.IsConnected);
            }
        }

        [Fact]
        public void ConnectWhereNothingListensEndsWithConnectError()
        {
            // Binding to port 0 gets a free loopback port from the system. Stopping the listener
            // leaves nothing listening there.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int closedPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            using (var h = new Harness(BusKind.Telrovex))
            {
                h.Core.ConnectEthernetConverter(IPAddress.Loopback, closedPort);
                var failed = h.WaitFinished(MainState.Connecting);
                Assert.NotNull(failed);
                // A refused TCP connect gives a connecting error, and Core returns to
                // Disconnected.
                Assert.IsType<ConnectingRemoteModelException>(failed.Error);
                Assert.Equal(MainState.Disconnected, h.Core.CurrentState);
            }
        }

        [Fact]
        public void FailedMultisenseConnectLetsGoOfItsLink()
        {
            using (var h = new Harness(BusKind.Telrovex))
            {
                // A Telrovex bus opens no session: the connect fails after its wait, and the converter then gets the bus.
                h.ConnectEthernet();
                Assert.IsType<ConnectingRemoteModelException>(h.WaitFinished(MainState.Connecting).Error);
                // Exactly one connection change, the failure, is reported.
                Assert.True(Harness.WaitFor(() => h.ConnectionChanges.Count == 1));
                h.ConnectConverter();
                Assert.Null(h.WaitFinished(MainState.Connecting).Error);
                // The quick query succeeding over the converter shows that the failed Ethernet
                // attempt did not keep the bus.
                h.Core.StartQuickQuery(2);
                Assert.Null(h.WaitFinished(MainState.ReadingQuickQuery).Error);
            }
        }

        [Fact]
        public void RefusedMultisenseSessionEndsConnectAndSendsNoHeartbeat()
        {
            using (var h = new Harness(BusKind.Multisense))
            {
                // A short period lets a heartbeat left running show at once.
                h.HeartbeatTimer.Interval = 300;
                h.StandIn.RefuseSessions = true;
                h.ConnectEthernet();
                var failed = h.WaitFinished(MainState.Connecting);
                Assert.NotNull(failed);
                Assert.IsType<ConnectingRemoteModelException>(failed.Error);
                // With a 300 ms period, a heartbeat left running would fire about three times
                // during this 1000 ms delay.
                Harness.WaitFor(() => false, 1000);

                // The refusal is the only connection change: nothing is written on the dropped link.
                Assert.IsType<ConnectingRemoteModelException>(h.ConnectionChanges.Single().Error);
                Assert.Equal(MainState.Disconnected, h.Core.CurrentState);
            }
        }

        [Fact]
        public void TelrovexSerialConnectsOverPtyAndLosesItWithTheBridge()
        {
            using (var h = new Harness(BusKind.Telrovex))
            {
                // A unique path under the temp folder is used for the pty link, so runs do not
                // collide.
                string link = Path.Combine(Path.GetTempPath(), "h2-pty-" + Guid.NewGuid().ToString("N"));
                // socat creates a pty, links it at that path and bridges it to the simulated bus's
                // TCP port. Process.Start throws if socat cannot be found.
                var socat = Process.Start(new ProcessStartInfo("socat", "pty,link=" + link + ",raw,echo=0 tcp:127.0.0.1:" + h.Port) { UseShellExecute = false });
                try
                {
                    // The link file appears only once socat has set up the pty, so connecting
                    // before then would fail.
                    Assert.True(Harness.WaitFor(() => File.Exists(link), 5000));

                    h.Core.ConnectSerial(link);
                    var connected = h.WaitFinished(MainState.Connecting);
                    Assert.NotNull(connected);
                    Assert.Null(connected.Error);
                    Assert.Equal(MainState.Idle, h.Core.CurrentState);

                    // The end of the pty bridge is a lost link.
                    socat.Kill();
                    var lost = h.WaitFinished(MainState.Disconnected);
                    Assert.NotNull(lost);
                    Assert.IsType<CommunicationRemoteModelException>(lost.Error);
                    Assert.False(h.ComManager.IsConnected);
                }
                finally
                {
                    // The bridge is killed here if an assertion failed before the kill above.
                    // Waiting up to 2 s lets it exit before the Harness is disposed.
                    if (!socat.HasExited)
                        socat.Kill();
                    socat.WaitForExit(2000);
                }
            }
        }
    }
}
