using System;
using System.Linq;
using DeviceStandIn;
using RemoteModel.Core;
using RemoteModel.Model;
using SenseNET;
using Xunit;
using MultisenseChartRecord = RemoteModel.Model.MultisenseChartRecord;

namespace RemoteModel.Tests
{
    public class LiveTests
    {
        /// <summary>Puts a Telrovex device into the repository the way the program does: a quick query.</summary>
        private static Device QueryTelrovex(Harness h, byte address)
        {
            h.Core.StartQuickQuery(address);
            Assert.NotNull(h.WaitFinished(MainState.ReadingQuickQuery));
            return h.Repository.GetDevice(address);
        }

        /// <summary>
        /// Unlike the Done helper in LogsTests, this does not check that Core is Idle afterwards.
        /// </summary>
        private static void AssertDone(Harness h, MainState operation)
        {
            var done = h.WaitFinished(operation);
            Assert.NotNull(done);
            Assert.Null(done.Error);
        }

        [Fact]
        public void TelrovexHistogramReadsLevelsAndSettings()
        {
            using (var h = new Harness(BusKind.Telrovex))
            {
                h.ConnectAndWaitIdle();
                var detector = (TelrovexDetector)QueryTelrovex(h, 2);
                SimDevice sim = h.Bus.Find(2);
                // Kept so the test can show that the histogram read puts a new settings object on
                // the detector.
                var queried = detector.Settings;
                h.Core.StartReadHistogram(detector);
                AssertDone(h, MainState.ReadingHistogram);
                Histogram histogram = ((Detector)h.Repository.GetDevice(2)).DevHistogram;
                Assert.Equal(sim.Level, histogram.DetectorOutput);
                Assert.Equal(sim.Levels.Fire1Level, histogram.Fire1);
                Assert.Equal(5.0, histogram.Sensitivity);
                // The get-function step adds the settings' levels and replaces the settings.
                Assert.Equal(sim.Levels.PreAlarmLevel, histogram.PreAlarmLevel);
                Assert.NotSame(queried, detector.Settings);
                // One sample so far: all of it in the level's class of both histograms.
                Assert.Equal(100.0, histogram.SlowHistogramClass[sim.Level / SimDevice.ClassWidth]);
                // The fast histogram is in percent too, so its classes add up to 100.
                Assert.Equal(100.0, histogram.FastHistogramClass.Sum());
                Assert.Equal(MainState.Idle, h.Core.CurrentState);
            }
        }

        [Fact]
        public void MultisenseHistogramReadsStatusAndAlarmThresholds()
        {
            using (var h = new Harness(BusKind.Multisense))
            {
                h.ConnectAndWaitIdle();
                SimDevice sim = h.Bus.Find(3);
                h.Core.StartReadHistogram(h.Repository.GetDevice(3));
                AssertDone(h, MainState.ReadingHistogram);
                Histogram histogram = ((Detector)h.Repository.GetDevice(3)).DevHistogram;
                Assert.Equal(sim.Levels.Fire2Level, histogram.Fire2);
                Assert.Equal(sim.Flow, histogram.Flow[0]);
                // The histogram reply came before the status poll: one sample, all in one class.
                Assert.Equal(100.0, histogram.SlowHistogramClass.Sum());
                Assert.Equal(sim.Levels.Fire1Level, histogram.Fire1Level);
            }
        }

        [Fact]
        public void ShortPollReportsAlarmAndBargraph()
        {
            using (var h = new Harness(BusKind.Telrovex))
            {
                h.ConnectAndWaitIdle();
                var detector = (Detector)QueryTelrovex(h, 5);
                SimDevice sim = h.Bus.Find(5);
                lock (h.Bus)
                    sim.Smoke = 70;
                h.Core.StartShortPoll(detector);
                AssertDone(h, MainState.ReadingShortPoll);
                var status = (BasicStatusFlags)detector.ShortPoll.Status;
                Assert.True(status.HasFlag(BasicStatusFlags.FireAlarm1) && !status.HasFlag(BasicStatusFlags.FireAlarm2));
                // The bargraph is the level scaled from percent to 0 to 255 with integer
                // arithmetic; a level of 50 gives 12750 / 100 = 127.
                Assert.Equal(sim.Level * 255 / 100, detector.ShortPoll.Bargraph);
                // No faults have been set on this simulated device.
                Assert.Equal(0, detector.ShortPoll.Faults);
            }
        }

        [Fact]
        public void MultisenseStatusIsStoredOnDetector()
        {
            using (var h = new Harness(BusKind.Multisense))
            {
                h.ConnectAndWaitIdle();
                // After a Multisense connect, address 2 is already in the repository as a
                // MultisenseDetector.
                var detector = (MultisenseDetector)h.Repository.GetDevice(2);
                h.Core.StartReadStatus(detector);
                AssertDone(h, MainState.ReadingStatus);
                SimDevice sim = h.Bus.Find(2);
                Assert.True(detector.DevStatus.StatusReceived);
                Assert.Equal(sim.Level, detector.DevStatus.DetectorLevel);
                Assert.Equal(sim.Levels.PreAlarmLevel, detector.DevStatus.PreAlarmLevel);
                Assert.Equal(21.5, detector.DevStatus.Temperature);
            }
        }

        [Fact]
        public void MultisenseStatusChangeOfCorrectedLevelAloneIsStored()
        {
            using (var h = new Harness(BusKind.Multisense))
            {
                h.ConnectAndWaitIdle();
                var detector = (MultisenseDetector)h.Repository.GetDevice(2);
                // The first status again, with only the corrected level (payload bytes 9 and 10) one hundredth up.
                var status = h.Bus.Handlers[Command.GetStatus];
                byte[] first = null;
                h.Bus.Handlers[Command.GetStatus] = (d, poll) =>
                {
                    // On the first call the real reply frame is stored and sent unchanged.
                    if (first == null)
                        return new[] { first = status(d, poll).Single() };
                    byte[] payload = SenseNETFrame.Payload(first);
                    payload[10]++;
                    // Later replies are rebuilt from the stored frame with the same start
                    // character and address, so only the changed byte differs.
                    return new[] { SenseNETFrame.Build(first[0], d.Address, Command.GetStatus, payload) };
                };
                h.Core.StartReadStatus(detector);
                AssertDone(h, MainState.ReadingStatus);
                double corrected = detector.DevStatus.CorrectedLevel;
                h.Core.StartReadStatus(detector);
                AssertDone(h, MainState.ReadingStatus);
                // Compared to two decimal places, so a change of one hundredth is seen exactly.
                Assert.Equal(corrected + 0.01, detector.DevStatus.CorrectedLevel, 2);
            }
        }

        [Fact]
        public void TelrovexExtendedStatusShowsHighestAlarmFaultAndOutput()
        {
            using (var h = new Harness(BusKind.Telrovex))
            {
                h.ConnectAndWaitIdle();
                var detector = (TelrovexDetector)QueryTelrovex(h, 3);
                SimDevice sim = h.Bus.Find(3);
                lock (h.Bus)
                {
                    sim.Faults = FaultFlags.FilterExpired;
                    sim.LatchedAlarms = BasicStatusFlags.FireAlarm1 | BasicStatusFlags.FireAlarm2;
                }
                h.Core.StartReadExtendedStatus(detector);
                AssertDone(h, MainState.ReadingStatus);
                // The fault set above comes back as the extended fault status.
                Assert.Equal(FaultFlags.FilterExpired, h.Repository.GetDevice(3).ExtendedStatus.FaultStatus);
                // Fire 2 comes with fire 1 set too; the higher alarm is the one shown.
                Assert.Equal(AlarmFlags.Fire2, h.Repository.GetDevice(3).ExtendedStatus.AlarmStatus);
                // The output comes from the bargraph, not from the fault byte.
                Assert.Equal(sim.Level, detector.DevHistogram.DetectorOutput, 0);
            }
        }

        [Fact]
        public void MultisenseExtendedAndNetworkStatusShowFaultWhileListening()
        {
            using (var h = new Harness(BusKind.Multisense))
            {
                h.ConnectAndWaitIdle();
                // The fault goes onto detector 4, which the extended and network reads below look
                // at.
                lock (h.Bus)
                    h.Bus.Find(4).Faults = FaultFlags.CommunicationBetweenBoards;
                // While the bus is listened to, another detector's short response comes before the reply.
                h.Core.StartListenSenseNETBus();
                // The listen session must have started before the handler is swapped.
                AssertDone(h, MainState.Listening);
                var statusFlags = h.Bus.Handlers[Command.GetStatusFlags];
                h.Bus.Handlers[Command.GetStatusFlags] = (d, poll) =>
                    new[] { SenseNETFrame.Build((byte)StartChar.Short, 2, null, new byte[] { 0, 0, 0 }) }.Concat(statusFlags(d, poll));
                h.Core.StartReadExtendedStatus(h.Repository.GetDevice(4));
                AssertDone(h, MainState.ReadingStatus);
                Assert.Equal(FaultFlags.CommunicationBetweenBoards, h.Repository.GetDevice(4).ExtendedStatus.FaultStatus);
                Assert.Equal(AlarmFlags.NONE, h.Repository.GetDevice(4).ExtendedStatus.AlarmStatus);

                // The display at address 1 is expected to report detector 4's fault in its network
                // status as well.
                h.Core.StartReadNetworkStatus((MultisenseDisplay)h.Repository.GetDevice(1));
                AssertDone(h, MainState.ReadingNetworkStatus);
                DeviceExtendedStatus network = ((MultisenseDisplay)h.Repository.GetDevice(1)).NetworkStatus;
                Assert.Equal(FaultFlags.CommunicationBetweenBoards, network.FaultStatus);
                Assert.Equal(AlarmFlags.NONE, network.AlarmStatus);
            }
        }

        [Fact]
        public void LiveChartGathersTwoSamples()
        {
            using (var h = new Harness(BusKind.Multisense))
            {
                h.ConnectAndWaitIdle();
                var detector = (MultisenseDetector)h.Repository.GetDevice(2);
                SimDevice sim = h.Bus.Find(2);
                // The first call stores one sample, and the second call, without the flag, adds
                // one more.
                h.Core.StartReadChartRecordLive(detector, true);
                AssertDone(h, MainState.ReadingChartLive);
                var chart = (MultisenseChartRecord)detector.Chart;
                Assert.Single(chart.Temperature);
                int first = sim.Level;
                h.Core.StartReadChartRecordLive(detector);
                AssertDone(h, MainState.ReadingChartLive);
                Assert.Equal(2, chart.Temperature.Count);
                // Both samples hold the simulated level read after each call.
                Assert.Equal(new double[] { first, sim.Level }, chart.DetectorLevel.Select(s => s.Y));
                // The second sample's fire 1 line holds the simulated fire 1 threshold.
                Assert.Equal(sim.Levels.Fire1Level, chart.Fire1[1].Y);
                Assert.Equal(21.5, chart.Temperature[0].Y);
            }
        }

        [Fact]
        public void LiveSampleOfDetectorRemovedMeanwhileFinishes()
        {
            using (var h = new Harness(BusKind.Multisense))
            {
                h.ConnectAndWaitIdle();
                var detector = (MultisenseDetector)h.Repository.GetDevice(2);
                // The stand-in answers no poll while the test holds the bus.
                lock (h.Bus)
                {
                    h.Core.StartReadChartRecordLive(detector, true);
                    // The device leaves the repository while its live read is still waiting for a
                    // reply.
                    h.Repository.RemoveDevice(2);
                }
                AssertDone(h, MainState.ReadingChartLive);
                // The read still finishes, and the detector object kept by the test receives its
                // one sample.
                Assert.Single(((MultisenseChartRecord)detector.Chart).DetectorLevel);
            }
        }

        [Fact]
        public void RequestDuringLiveReadRunsAfterIt()
        {
            using (var h = new Harness(BusKind.Multisense))
            {
                h.ConnectAndWaitIdle();
                var detector = (MultisenseDetector)h.Repository.GetDevice(3);
                // The stand-in answers no poll while the test holds the bus.
                lock (h.Bus)
                {
                    h.Core.StartReadChartRecordLive(detector, true);
                    h.Core.StartReadStatus(detector);
                    // The queue holds one request; a second one is dropped.
                    h.Core.StartReadNetworkStatus((MultisenseDisplay)h.Repository.GetDevice(1));
                }
                AssertDone(h, MainState.ReadingChartLive);
                // The status request has not run yet when the live read finishes; it runs after
                // it.
                Assert.False(detector.DevStatus.StatusReceived);
                Assert.True(Harness.WaitFor(() => detector.DevStatus.StatusReceived && h.Core.CurrentState == MainState.Idle));
                AssertDone(h, MainState.ReadingStatus);
                // Pumps for 400 ms so a dropped request would have had time to finish if it had
                // run.
                Harness.WaitFor(() => false, 400);
                // A timeout of 0 checks the record at once and once more on the next timer tick.
                Assert.Null(h.WaitFinished(MainState.ReadingNetworkStatus, 0));
            }
        }
    }
}
