/*
 * Tests of event-log and chart-record jobs and of saving and opening log, chart and layout files.
 * Job tests connect a Harness and read logs whole, by time range or by count, erase them, or
 * cancel them. The Telrovex helper first runs a quick query so the device is in the repository.
 * Results are compared with the simulated device's events and samples as tuples, in order. File
 * tests write into a unique temporary folder that finally deletes. They save and reopen files
 * through the serializers, or open files built by hand in older formats.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using DeviceStandIn;
using RemoteModel.Core;
using RemoteModel.Model;
using SenseNET;
using Xunit;
using EventLog = RemoteModel.Model.EventLog;
using EventMsg = RemoteModel.Model.EventMsg;
using MultisenseChartRecord = RemoteModel.Model.MultisenseChartRecord;
using MultisenseEventMsg = RemoteModel.Model.MultisenseEventMsg;
using TelrovexChartRecord = RemoteModel.Model.TelrovexChartRecord;
using HSSD2ChartRecord = RemoteModel.Model.HSSD2ChartRecord;
using TelrovexEventMsg = RemoteModel.Model.TelrovexEventMsg;
using DeviceInfo = RemoteModel.Model.DeviceInfo;

namespace RemoteModel.Tests
{
    public class LogsTests
    {
        #region Jobs

        [Fact]
        public void TelrovexEventLogReadsWholeByDateRangeAndByCount()
        {
            using (var h = Telrovex(2))
            {
                Device device = h.Repository.GetDevice(2);
                // The simulated events, in the order the read should return them.
                List<SimEvent> events = h.Bus.Find(2).Events;

                h.Core.StartReadEventLog(device);
                Done(h, MainState.ReadingEventLog);
                Assert.All(device.DeviceEventLog.EventsCollection, m => Assert.IsType<TelrovexEventMsg>(m));
                // The whole read returns every event in order, each tagged with address 2.
                AssertEvents(events, device.DeviceEventLog, 2);

                // The range includes both ends: events 3 to 7 are five events, hence
                // Skip(3).Take(5).
                h.Core.StartReadEventLog(device, events[3].Time, events[7].Time);
                Done(h, MainState.ReadingEventLog);
                AssertEvents(events.Skip(3).Take(5), device.DeviceEventLog, 2);

                // A read by count 4 is expected to return the events from index 8 on.
                h.Core.StartReadEventLog(device, 4);
                Done(h, MainState.ReadingEventLog);
                AssertEvents(events.Skip(8), device.DeviceEventLog, 2);
            }
        }

        [Fact]
        public void MultisenseEventLogReadsWholeByDateRangeAndByCount()
        {
            using (var h = Multisense())
            {
                Device device = h.Repository.GetDevice(3);
                List<SimEvent> events = h.Bus.Find(3).Events;

                h.Core.StartReadEventLog(device);
                Done(h, MainState.ReadingEventLog);
                Assert.All(device.DeviceEventLog.EventsCollection, m => Assert.IsType<MultisenseEventMsg>(m));
                AssertEvents(events, device.DeviceEventLog, 3);
                // The log's start time comes from the simulated device's LogStart.
                Assert.Equal(h.Bus.Find(3).LogStart, device.DeviceEventLog.StartDateTime);

                // Events 2 to 10 inclusive are nine events, hence Skip(2).Take(9).
                h.Core.StartReadEventLog(device, events[2].Time, events[10].Time);
                Done(h, MainState.ReadingEventLog);
                AssertEvents(events.Skip(2).Take(9), device.DeviceEventLog, 3);

                // A read by count 5 is expected to return the events from index 7 on.
                h.Core.StartReadEventLog(device, 5);
                Done(h, MainState.ReadingEventLog);
                AssertEvents(events.Skip(7), device.DeviceEventLog, 3);
            }
        }

        [Fact]
        public void TelrovexEventLogEraseThenReadGivesEmptyLog()
        {
            using (var h = Telrovex(3))
            {
                Device device = h.Repository.GetDevice(3);
                h.Core.StartReadEventLog(device);
                Done(h, MainState.ReadingEventLog);
                Assert.NotEmpty(device.DeviceEventLog.EventsCollection);

                // The erase empties both the model and the simulated device's events.
                h.Core.StartEraseEventLog(device);
                Done(h, MainState.ErasingEventLog);
                Assert.Empty(device.DeviceEventLog.EventsCollection);
                lock (h.Bus)
                    Assert.Empty(h.Bus.Find(3).Events);

                // A later read finds nothing, so the erase was not only local.
                h.Core.StartReadEventLog(device);
                Done(h, MainState.ReadingEventLog);
                Assert.Empty(device.DeviceEventLog.EventsCollection);
            }
        }

        [Fact]
        public void TelrovexChartRecordReadsWholeThenEraseEmptiesIt()
        {
            using (var h = Telrovex(2))
            {
                SimDevice sim = h.Bus.Find(2);
                h.Core.StartReadChartRecord(h.Repository.GetDevice(2));
                Done(h, MainState.ReadingChartRecord);
                var chart = Assert.IsType<TelrovexChartRecord>(((Detector)h.Repository.GetDevice(2)).Chart);
                Assert.Equal(sim.ChartRate, chart.ChartRate);
                // Sample value 0 is the level line and value 3 is the flow line.
                AssertLine(sim.Samples, 0, chart.DetectorLevel);
                AssertLine(sim.Samples, 3, chart.Flow);

                // A Stratos record has no fire 1 line; the erase empties the lines it has.
                h.Core.StartEraseChartRecord(h.Repository.GetDevice(2));
                Done(h, MainState.ErasingChartRecord);
                Assert.Empty(chart.DetectorLevel);
                Assert.Empty(chart.Flow);
            }
        }

        [Fact]
        public void Hssd2ChartRecordReadsFourFlowsThenFlowSettingsThenEraseEmptiesIt()
        {
            using (var h = new Harness(BusKind.Telrovex))
            {
                SimDevice sim = h.Bus.Find(3);
                // The type is changed before connecting so that the quick query creates an
                // Hssd2Detector.
                lock (h.Bus)
                    sim.Type = DeviceType.VESDAHSSD2;
                h.ConnectAndWaitIdle();
                h.Core.StartQuickQuery(3);
                Done(h, MainState.ReadingQuickQuery);
                var device = Assert.IsType<Hssd2Detector>(h.Repository.GetDevice(3));
                // Kept so the test can show that the chart read replaces the settings.
                RemoteModel.Model.DeviceSettings before = device.Settings;

                h.Core.StartReadChartRecord(device);
                Done(h, MainState.ReadingChartRecord);
                var chart = Assert.IsType<HSSD2ChartRecord>(((Detector)h.Repository.GetDevice(3)).Chart);
                AssertLine(sim.Samples, 0, chart.DetectorLevel);
                AssertLine(sim.Samples, 3, chart.Flow);
                // Value 9 of each sample fills the fourth flow line.
                AssertLine(sim.Samples, 9, chart.Flow4);
                Assert.NotSame(before, h.Repository.GetDevice(3).Settings);

                // An HSSD2 record has no fire 1 line either; the erase empties the four flows.
                h.Core.StartEraseChartRecord(device);
                Done(h, MainState.ErasingChartRecord);
                Assert.Empty(chart.Flow4);
            }
        }

        [Fact]
        public void MultisenseChartRecordReadsWholeByDateRangeByCountAndGraphical()
        {
            using (var h = Multisense())
            {
                var device = (MultisenseDetector)h.Repository.GetDevice(2);
                SimDevice sim = h.Bus.Find(2);
                List<SimSample> samples = sim.Samples;

                h.Core.StartReadChartRecord(device);
                Done(h, MainState.ReadingChartRecord);
                // A whole read fills both the chart and the offline chart with every sample.
                AssertChart(samples, device.Chart);
                AssertChart(samples, device.OfflineChart);
                // A view still bound to the read's flag reads it with no operation running.
                Assert.False(h.Core.DynamicFileDownload);

                // Samples 10 to 19 inclusive are ten points, hence Skip(10).Take(10).
                h.Core.StartReadChartRecord(device, samples[10].Time, samples[19].Time);
                Done(h, MainState.ReadingChartRecord);
                AssertChart(samples.Skip(10).Take(10), device.Chart);

                // A read by count 7 is expected to return the samples from index 53 on.
                h.Core.StartReadChartRecord(device, 7);
                Done(h, MainState.ReadingChartRecord);
                AssertChart(samples.Skip(53), device.Chart);

                // Graphical reads ask for the graphical file, whose samples carry no times of their own.
                h.Core.StartReadGraphicalChartRecord(device);
                Done(h, MainState.ReadingChartRecord);
                Assert.True(sim.PreparedFiles.ContainsKey(FileID.GraphicalChartRecord));
                // The stored points are still expected to carry the same times as the simulated
                // samples.
                AssertChart(samples, device.Chart);

                h.Core.StartReadGraphicalChartRecord(device, samples[5].Time, samples[14].Time);
                Done(h, MainState.ReadingChartRecord);
                AssertChart(samples.Skip(5).Take(10), device.Chart);
            }
        }

        [Fact]
        public void MultisenseChartRecordEraseThenReadGivesEmptyChart()
        {
            using (var h = Multisense())
            {
                var device = (MultisenseDetector)h.Repository.GetDevice(4);
                var states = new List<MainState>();
                h.Core.StartReadChartRecord(device);
                Done(h, MainState.ReadingChartRecord);
                // Subscribing after the first read records only the erase's state changes; the
                // lock guards the list between the handler and the check.
                h.Core.PropertyChanged += (s, e) => { if (e.PropertyName == "CurrentState") lock (states) states.Add(h.Core.CurrentState); };

                h.Core.StartEraseChartRecord(device);
                Done(h, MainState.ErasingChartRecord);
                Assert.Empty(device.OfflineChart.DetectorLevel);
                Assert.False(device.Chart.AreSamples);
                Assert.Equal(0, device.Chart.NumberOfSamples);
                // After the erase the chart has no newest sample, so the value is the DateTime
                // default.
                Assert.Equal(default(DateTime), device.Chart.NewestSample);
                lock (states)
                    Assert.Equal("ErasingChartRecord Idle", string.Join(" ", states));
                lock (h.Bus)
                    Assert.Empty(h.Bus.Find(4).Samples);

                h.Core.StartReadChartRecord(device);
                Done(h, MainState.ReadingChartRecord);
                Assert.Empty(device.Chart.DetectorLevel);
                Assert.False(device.Chart.AreSamples);
            }
        }

        [Fact]
        public void CancelledEventLogReadSendsCancelMarkerAndEndsAborted()
        {
            using (var h = Multisense())
            {
                Device device = h.Repository.GetDevice(2);
                SimDevice sim = h.Bus.Find(2);
                List<AsyncUserRequest> requests = RecordRequests(h);
                // A segment size of 4 spreads the log over many segments, so a cancel can arrive
                // in the middle.
                h.Bus.LogSegmentSize = 4;

                h.Core.StartReadEventLog(device);
                Assert.True(Harness.WaitFor(() => sim.SegmentsServed > 0));
                lock (h.Bus)
                    h.Core.CancelEventLogTransmision(device);
                Done(h, MainState.ReadingEventLog);
                lock (requests)
                    Assert.Contains(AsyncUserRequest.Aborted, requests);
                lock (h.Bus)
                {
                    // The cancel marker dropped the prepared file before the transfer ended.
                    Assert.False(sim.PreparedFiles.ContainsKey(FileID.EventLog));
                    // Adding 3 before dividing by 4 rounds up to whole segments, and 1 more is
                    // added. With 12 events, 11 + 132 + 3 = 146, and 146 / 4 = 36, so the bound is
                    // 37. Serving fewer segments than that shows the transfer stopped early.
                    Assert.True(sim.SegmentsServed < 1 + (11 + 11 * sim.Events.Count + 3) / 4);
                }
            }
        }

        [Fact]
        public void ChartReadCancelledBeforePrepareReplyEndsAbortedWithoutSegments()
        {
            using (var h = Multisense())
            {
                Device device = h.Repository.GetDevice(3);
                SimDevice sim = h.Bus.Find(3);
                List<AsyncUserRequest> requests = RecordRequests(h);

                lock (h.Bus)
                {
                    h.Core.StartReadChartRecord(device);
                    h.Core.CancelChartRecordTransmision(device);
                }
                Done(h, MainState.ReadingChartRecord);
                lock (requests)
                    Assert.Contains(AsyncUserRequest.Aborted, requests);
                // No segment was ever served.
                Assert.Equal(0, sim.SegmentsServed);
            }
        }

        #endregion

        #region Files

        [Fact]
        public void EventLogChartAndLayoutSavedToFilesOpenEqual()
        {
            // A fresh folder for each run; the finally block deletes it even when an assertion
            // fails.
            string folder = Path.Combine(Path.GetTempPath(), "LogsTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                using (var h = Multisense())
                {
                    var device = (MultisenseDetector)h.Repository.GetDevice(2);
                    h.Core.StartReadEventLog(device);
                    Done(h, MainState.ReadingEventLog);
                    h.Core.StartReadChartRecord(device);
                    Done(h, MainState.ReadingChartRecord);

                    string logPath = Path.Combine(folder, "log.xml");
                    // Saving and opening the log must keep the device's address and type and every
                    // event in order.
                    new EventLogSerializer().Serialize(logPath, new SerializableEventLog(device.DeviceEventLog, device));
                    SerializableEventLog log = new EventLogSerializer().Deserialize(logPath);
                    Assert.Equal(device.Address, log.DeviceAddress);
                    Assert.Equal(device.Settings.DevInfo.DeviceType, log.DeviceType);
                    Assert.Equal(Events(device.DeviceEventLog), Events(log.EventLog));

                    string chartPath = Path.Combine(folder, "chart.xml");
                    new ChartRecordSerializer().Serialize(chartPath, new SerializableChartRecord(device.Chart, device));
                    SerializableChartRecord chart = new ChartRecordSerializer().Deserialize(chartPath);
                    Assert.Equal(device.Settings.DevInfo.DeviceText, chart.DeviceDescription);
                    var read = Assert.IsType<MultisenseChartRecord>(chart.Chart);
                    var original = (MultisenseChartRecord)device.Chart;
                    // Each function picks one of the seven lines, which are compared point by
                    // point between the saved and reopened chart.
                    foreach (Func<MultisenseChartRecord, ChartLine> line in new Func<MultisenseChartRecord, ChartLine>[] { c => c.DetectorLevel, c => c.Fire1, c => c.Fire2, c => c.Flow, c => c.PreAlarm, c => c.Aux, c => c.Temperature })
                        Assert.Equal(Points(line(original)), Points(line(read)));
                    Assert.Equal(original.ChartRate, read.ChartRate);

                    string layoutPath = Path.Combine(folder, "layout.xml");
                    // The layout holds the device info of every repository device, and after
                    // reopening their address, type and text must come back in the same order.
                    var infos = new Collection<DeviceInfo>(h.Repository.DeviceCollection.Select(d => d.Settings.DevInfo).ToList());
                    new LayoutSerializer().Serialize(layoutPath, new SerializableLayout(infos));
                    SerializableLayout layout = new LayoutSerializer().Deserialize(layoutPath);
                    Assert.Equal(infos.Select(i => Tuple.Create(i.DeviceAddress, i.DeviceType, i.DeviceText)),
                                 layout.DevInfoCollection.Select(i => Tuple.Create(i.DeviceAddress, i.DeviceType, i.DeviceText)));
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void LegacyEventLogAndChartFilesOpen()
        {
            string folder = Path.Combine(Path.GetTempPath(), "LogsTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // Remote 3.X event log: Telrovex event records back to back.
                string logPath = Path.Combine(folder, "old.log");
                File.WriteAllBytes(logPath, new byte[] { 7, 3, 1, 2, 3, 24, 5, 6, 10, 20, 30, 7, 4, 0, 0, 9, 24, 5, 6, 11, 0, 0 });
                SerializableEventLog log = new EventLogSerializer().Deserialize(logPath);
                Assert.Equal(7, log.DeviceAddress);
                Assert.Equal(new[] { Tuple.Create((byte)3, (byte)1, (byte)2, (byte)3, new DateTime(2024, 5, 6, 10, 20, 30)), Tuple.Create((byte)4, (byte)0, (byte)0, (byte)9, new DateTime(2024, 5, 6, 11, 0, 0)) },
                             Events(log.EventLog));

                // Remote 2K chart: 4 bytes, version 3.1, count, full-second kind, address - 1, rate, newest D M Y h m s, then
                // (flow, level) pairs doubled.
                string chartPath = Path.Combine(folder, "old.chr");
                // The writer uses little-endian order; Write(3) is a 4-byte int and each short is
                // 2 bytes.
                using (var writer = new BinaryWriter(File.Create(chartPath)))
                {
                    writer.Write(new byte[] { 0, 0, 0, 0, 3, 1 });
                    writer.Write(3);
                    writer.Write((short)0);
                    // Stored as address minus one, so 4 reads back as address 5.
                    writer.Write((short)4);
                    // A rate of 2 puts the samples 2 seconds apart, going back from the newest.
                    writer.Write((short)2);
                    writer.Write(new byte[] { 6, 5, 24, 12, 0, 10 });
                    // Each pair is halved: (20, 40), (22, 44) and (24, 46) give flows 10, 11 and
                    // 12 and levels 20, 22 and 23.
                    foreach (short value in new short[] { 20, 40, 22, 44, 24, 46 })
                        writer.Write(value);
                }
                SerializableChartRecord chart;
                // Another program holding the file open for reading does not stop the read.
                using (File.OpenRead(chartPath))
                    chart = new ChartRecordSerializer().Deserialize(chartPath);
                Assert.Equal("3.1", chart.AssemblyVersion);
                Assert.Equal(5, chart.DeviceAddress);
                var record = Assert.IsType<TelrovexChartRecord>(chart.Chart);
                Assert.Equal(TelrovexChartRecord.SampleType.Flow1, record.TracesType);
                DateTime newest = new DateTime(2024, 5, 6, 12, 0, 10);
                // Three samples at the newest time minus 4 s, minus 2 s and at the newest time,
                // with their halved levels.
                Assert.Equal(new[] { Tuple.Create(newest.AddSeconds(-4), 20.0), Tuple.Create(newest.AddSeconds(-2), 22.0), Tuple.Create(newest, 23.0) }, Points(record.DetectorLevel));
                Assert.Equal(new[] { 10.0, 11.0, 12.0 }, record.Flow.Select(s => s.Y));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Connects, then runs a quick query so GetDevice finds the device at the given address;
        /// the caller disposes of the harness.
        /// </summary>
        private static Harness Telrovex(byte address)
        {
            var h = new Harness(BusKind.Telrovex);
            h.ConnectAndWaitIdle();
            h.Core.StartQuickQuery(address);
            Done(h, MainState.ReadingQuickQuery);
            return h;
        }

        /// <summary>
        /// After a Multisense connect the repository already holds the devices, so no query is
        /// needed.
        /// </summary>
        private static Harness Multisense()
        {
            var h = new Harness(BusKind.Multisense);
            h.ConnectAndWaitIdle();
            return h;
        }

        /// <summary>
        /// Stricter than a bare finish check: no error, and Core back in Idle.
        /// </summary>
        private static void Done(Harness h, MainState operation)
        {
            OperationFinishedEventArgs finished = h.WaitFinished(operation);
            Assert.NotNull(finished);
            Assert.Null(finished.Error);
            Assert.Equal(MainState.Idle, h.Core.CurrentState);
        }

        private static List<AsyncUserRequest> RecordRequests(Harness h)
        {
            var requests = new List<AsyncUserRequest>();
            // Tests read the list under the same lock that guards the add here.
            h.Core.PropertyChanged += (s, e) => { if (e.PropertyName == "UserRequest") lock (requests) requests.Add(h.Core.UserRequest); };
            return requests;
        }

        private static IEnumerable<Tuple<byte, byte, byte, byte, DateTime>> Events(EventLog log)
        {
            // Messages that are not TelrovexEventMsg are cast to MultisenseEventMsg, so any other
            // message type throws. ToList makes the projection concrete before it is compared.
            return log.EventsCollection.Select(m => Tuple.Create(m is TelrovexEventMsg ? (byte)((TelrovexEventMsg)m).EventType : (byte)((MultisenseEventMsg)m).EventType,
                m.Aux1, m.Aux2, m.Aux3, m.EventDateTime)).ToList();
        }

        private static void AssertEvents(IEnumerable<SimEvent> expected, EventLog log, byte address)
        {
            // Order matters: the log must list the events in the order of the simulated ones.
            Assert.Equal(expected.Select(e => Tuple.Create(e.Type, e.Aux1, e.Aux2, e.Aux3, e.Time)), Events(log));
            // Every message must also carry the device's address.
            Assert.All(log.EventsCollection, m => Assert.Equal(address, m.Address));
        }

        private static List<Tuple<DateTime, double>> Points(ChartLine line)
        {
            // A line becomes a list of (time, value) pairs so two lines can be compared with
            // Equal.
            return line.Select(s => Tuple.Create(s.X, s.Y)).ToList();
        }

        private static void AssertLine(IEnumerable<SimSample> samples, int value, ChartLine line)
        {
            // The sample value at the given index is widened to double to match the line's values.
            Assert.Equal(samples.Select(s => Tuple.Create(s.Time, (double)s.Values[value])), Points(line));
        }

        private static void AssertChart(IEnumerable<SimSample> samples, ChartRecord chart)
        {
            // IsType fails the test unless the chart is a MultisenseChartRecord, and the seven
            // lines take sample values 0 to 6.
            var record = Assert.IsType<MultisenseChartRecord>(chart);
            AssertLine(samples, 0, record.DetectorLevel);
            AssertLine(samples, 1, record.Fire1);
            AssertLine(samples, 2, record.Fire2);
            AssertLine(samples, 3, record.Flow);
            AssertLine(samples, 4, record.PreAlarm);
            AssertLine(samples, 5, record.Aux);
            AssertLine(samples, 6, record.Temperature);
        }

        #endregion
    }
}
