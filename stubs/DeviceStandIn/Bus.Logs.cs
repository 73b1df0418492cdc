// Device stand-in: the event log and chart record polls (Telrovex one-message reads, Multisense prepare and file
// segments, erase), answered from SimDevice.Logs.cs. Layouts: stubs/Libraries/SenseNET/SenseNETMessageDecoding.Logs.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using SenseNET;

namespace DeviceStandIn
{
    public partial class Bus
    {
        /// <summary>File bytes per data segment.</summary>
        public int LogSegmentSize { get; set; }

        partial void RegisterLogs()
        {
            LogSegmentSize = 100;
            Handlers[Command.ReqEventLog] = (d, poll) => d == null ? null : new[] { Reply(d, Command.ReqEventLog, TelrovexEventLog(d, SenseNETFrame.Payload(poll))) };
            Handlers[Command.ReqTelrovexChartRecord] = (d, poll) => d == null ? null : new[] { Reply(d, Command.ReqTelrovexChartRecord, TelrovexChart(d)) };
            Handlers[Command.PrepareChartRecord] = Prepare;
            Handlers[Command.ReadFileSegment] = FileSegment;
            Handlers[Command.EraseEventLog] = (d, poll) => d == null ? null : Erase(d, Command.EraseEventLog, () => d.Events.Clear());
            Handlers[Command.EraseChartRecord] = (d, poll) => d == null ? null : Erase(d, Command.EraseChartRecord, () => d.Samples.Clear());
        }

        /// <summary>[count 2] and Telrovex event records from the first entry asked for (all without one).</summary>
        private static IEnumerable<byte> TelrovexEventLog(SimDevice d, byte[] payload)
        {
            List<SimEvent> events = d.Events.Skip(payload.Length == 2 ? (payload[0] << 8) | payload[1] : 0).ToList();
            return new[] { (byte)(events.Count >> 8), (byte)events.Count }
                .Concat(events.SelectMany(e => new[] { d.Address, e.Type, e.Aux1, e.Aux2, e.Aux3 }.Concat(Time6(e.Time))));
        }

        /// <summary>[traces][rate][newest Time6][count 2] then per sample the level and the device's traces.</summary>
        private static IEnumerable<byte> TelrovexChart(SimDevice d)
        {
            TelrovexChartRecord.SampleType traces = d.ChartTraces;
            DateTime newest = d.Samples.Count > 0 ? d.Samples.Last().Time : d.LogStart;
            return new[] { (byte)traces, (byte)d.ChartRate }.Concat(Time6(newest)).Concat(new[] { (byte)(d.Samples.Count >> 8), (byte)d.Samples.Count })
                .Concat(d.Samples.SelectMany(s => traces == TelrovexChartRecord.SampleType.Fire ? new[] { s.Values[0], s.Values[1] }
                    : traces == TelrovexChartRecord.SampleType.FlowSingle ? new[] { s.Values[0], s.Values[3] }
                    : new[] { s.Values[0], s.Values[3], s.Values[7], s.Values[8], s.Values[9] }));
        }

        /// <summary>
        /// Makes the file the poll asks for from the device's records (all, between the dates, or the newest count) and keeps
        /// it for the segment polls.
        /// </summary>
        private IEnumerable<byte[]> Prepare(SimDevice d, byte[] poll)
        {
            byte[] p = SenseNETFrame.Payload(poll);
            if (d == null || p.Length != 20)
                return null;
            var file = (FileID)p[0];
            var mode = (ChartMode)p[1];
            DateTime? end = ReadTime7(p, 2), start = ReadTime7(p, 9);
            int count = (p[16] << 24) | (p[17] << 16) | (p[18] << 8) | p[19];
            Func<DateTime, bool> inRange = t => (mode != ChartMode.DateTimePeriod && mode != ChartMode.GraphicalChartRecord) || !end.HasValue || (t >= start && t <= end);
            Func<int, int> skip = total => mode == ChartMode.NumberRecords ? Math.Max(0, total - count) : 0;
            var data = new List<byte>();
            if (file == FileID.EventLog)
            {
                List<SimEvent> events = d.Events.Where(e => inRange(e.Time)).ToList();
                events = events.Skip(skip(events.Count)).ToList();
                data.AddRange(Time7(d.LogStart).Concat(Number(events.Count, 4)));
                data.AddRange(events.SelectMany(e => new[] { e.Type, e.Aux1, e.Aux2, e.Aux3 }.Concat(Time7(e.Time))));
            }
            else
            {
                List<SimSample> samples = d.Samples.Where(s => inRange(s.Time)).ToList();
                samples = samples.Skip(skip(samples.Count)).ToList();
                data.AddRange(Number(d.ChartRate, 2).Concat(Number(samples.Count, 4)));
                if (file == FileID.GraphicalChartRecord)
                    data.AddRange(Time7(samples.Count > 0 ? samples[0].Time : d.LogStart).Concat(samples.SelectMany(s => s.Values.Take(7))));
                else
                    data.AddRange(samples.SelectMany(s => Time7(s.Time).Concat(s.Values.Take(7))));
            }
            d.PreparedFiles[file] = data.ToArray();
            return new[] { Reply(d, Command.PrepareChartRecord, new[] { (byte)OperationResultErrorCode.OK }) };
        }

        /// <summary>
        /// Segment 0: the header of the prepared file; 1..N: its bytes; a cancel marker (0xFFFF or 0xFFFFFFFF, after the
        /// protocol version) drops the file and is echoed. No prepared file or a segment past the end: NACK.
        /// </summary>
        private IEnumerable<byte[]> FileSegment(SimDevice d, byte[] poll)
        {
            byte[] p = SenseNETFrame.Payload(poll);
            if (d == null || p.Length != 5)
                return null;
            var file = (FileID)p[0];
            uint segment = ((uint)p[1] << 24) | ((uint)p[2] << 16) | ((uint)p[3] << 8) | p[4];
            var head = new List<byte>(p);
            byte[] data;
            if (segment == 0xFFFF || segment == 0xFFFFFFFF)
            {
                d.PreparedFiles.Remove(file);
                return new[] { Segment(d, head) };
            }
            int segments = d.PreparedFiles.TryGetValue(file, out data) ? (data.Length + LogSegmentSize - 1) / LogSegmentSize : 0;
            if (data == null || segment > segments)
                return new[] { SenseNETFrame.Build((byte)StartChar.NackResponse, d.Address, Command.ReadFileSegment, new byte[] { 1 }) };
            d.SegmentsServed++;
            if (segment == 0)
            {
                int records = file == FileID.EventLog ? (data.Length - 11) / 11 : (int)((data[2] << 24) | (data[3] << 16) | (data[4] << 8) | data[5]);
                head.AddRange(Number(segments, 2).Concat(Number(data.Length, 4)).Concat(new[] { (byte)file }).Concat(Number(records, 4)));
            }
            else
                head.AddRange(data.Skip((int)(segment - 1) * LogSegmentSize).Take(LogSegmentSize));
            return new[] { Segment(d, head) };
        }

        private static byte[] Segment(SimDevice d, List<byte> payload)
        {
            return SenseNETFrame.Build((byte)StartChar.LongMessage, d.Address, Command.ReadFileSegment, payload.ToArray());
        }

        private static IEnumerable<byte[]> Erase(SimDevice d, Command command, Action erase)
        {
            erase();
            return new[] { SenseNETFrame.Build((byte)StartChar.BasicResponse, d.Address, command, null) };
        }

        private static IEnumerable<byte> Number(int value, int length)
        {
            return Enumerable.Range(0, length).Select(i => (byte)(value >> (8 * (length - 1 - i))));
        }

        private static byte[] Time6(DateTime t)
        {
            return new[] { (byte)(t.Year - 2000), (byte)t.Month, (byte)t.Day, (byte)t.Hour, (byte)t.Minute, (byte)t.Second };
        }

        private static IEnumerable<byte> Time7(DateTime t)
        {
            return Number(t.Year, 2).Concat(Time6(t).Skip(1));
        }

        /// <summary>A Time7 of the poll; null for seven zero bytes (no date).</summary>
        private static DateTime? ReadTime7(byte[] p, int o)
        {
            if (p.Skip(o).Take(7).All(b => b == 0))
                return null;
            return new DateTime((p[o] << 8) | p[o + 1], p[o + 2], p[o + 3], p[o + 4], p[o + 5], p[o + 6]);
        }
    }
}
