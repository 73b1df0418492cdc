// Stand-in for the SenseNET library's event log and chart record decoders (Telrovex one-message replies, Multisense
// prepare replies, file segments and whole files, the legacy Telrovex event log file), written from the callers in
// 001_RemoteModel.
//
// Payload layouts (the stand-in's own; numbers big-endian). Time6 = [year-2000][month][day][hour][minute][second];
// Time7 = [year 2][month][day][hour][minute][second].
// - Telrovex event record (11 bytes): [address][TelrovexEventType][aux1][aux2][aux3][Time6].
//   Event log reply '<' addr 'E': [count 2][records]. Legacy event log file: records back to back, nothing else.
// - Telrovex chart reply '<' addr 'K': [SampleType][chart rate s][newest sample Time6][count 2] then per sample, oldest
//   first: [detector level] and [fire1] (Fire), [flow] (FlowSingle) or [flow1][flow2][flow3][flow4] (FlowQuad).
// - Erase replies '=' addr 'e' (event log) / 'k' (chart record): no payload.
// - Prepare poll '>' addr 'C': [FileID][ChartMode][end Time7][start Time7][count 4] (absent date: zeros); reply
//   '<' addr 'C': [OperationResultErrorCode].
// - Segment poll '>' addr 'R': [FileID][segment 4]. Replies '{' addr 'R' [FileID][segment 4] then: segment 0
//   [data segments 2][file length 4][file format = FileID][records 4]; segment 1..N the next file bytes; a cancel
//   marker (0xFFFF or 0xFFFFFFFF) as segment: nothing more.
// - Files (records run over segment boundaries; the undecoded tail of one segment is the rest carried to the next):
//   event log: [start Time7][count 4] then records [MultisenseEventType][aux1][aux2][aux3][Time7];
//   date-time chart: [chart rate s 2][count 4] then samples [Time7][values 7];
//   graphical chart: [chart rate s 2][count 4][oldest sample Time7] then samples [values 7], evenly spaced.
//   Values: [detector level][fire1][fire2][flow][prealarm][aux][temperature].
using System;
using System.Collections.Generic;
using System.Linq;

namespace SenseNET
{
    public static partial class SenseNETMessageDecoding
    {
        private const int TelrovexEventSize = 11;
        private const int EventSize = 11;
        private const int ValuesSize = 7;

        #region Telrovex

        public static EventLog DecodeTelrovexEventLogResponse(byte[] message, out int entries)
        {
            byte[] p = ReplyPayload(message, Command.ReqEventLog, 2);
            entries = (p[0] << 8) | p[1];
            if (p.Length != 2 + entries * TelrovexEventSize)
                throw new SenseNETProtocolException("Event log reply of " + p.Length + " bytes for " + entries + " entries.");
            return TelrovexEvents(p.Skip(2).ToArray());
        }

        /// <summary>A Remote 3.X event log file: Telrovex event records back to back.</summary>
        public static EventLog DecodeTelrovexEventLogExtraData(byte[] data)
        {
            if (data == null || data.Length % TelrovexEventSize != 0)
                throw new SenseNETProtocolException("Not a Telrovex event log file.");
            return TelrovexEvents(data);
        }

        public static TelrovexChartRecord DecodeTelrovexChartRecordResponse(byte[] message, out int index)
        {
            byte[] p = ReplyPayload(message, Command.ReqTelrovexChartRecord, 10);
            var type = (TelrovexChartRecord.SampleType)p[0];
            int count = (p[8] << 8) | p[9];
            int width = type == TelrovexChartRecord.SampleType.FlowQuad ? 5 : 2;
            if (type > TelrovexChartRecord.SampleType.FlowQuad || p.Length != 10 + count * width)
                throw new SenseNETProtocolException("Bad chart record reply.");
            TelrovexChartRecord chart = type == TelrovexChartRecord.SampleType.FlowQuad
                ? new HSSD2ChartRecord(count, ReadTime(p, 2, false), p[1])
                : new TelrovexChartRecord(count, ReadTime(p, 2, false), p[1]);
            chart.TracesType = type;
            for (int o = 10; o < p.Length; o += width)
            {
                chart.DetectorLevel.Add(p[o]);
                if (type == TelrovexChartRecord.SampleType.Fire)
                    chart.Fire1.Add(p[o + 1]);
                else
                    chart.Flow.Add(p[o + 1]);
                var hssd2 = chart as HSSD2ChartRecord;
                if (hssd2 != null)
                {
                    hssd2.Flow2.Add(p[o + 2]);
                    hssd2.Flow3.Add(p[o + 3]);
                    hssd2.Flow4.Add(p[o + 4]);
                }
            }
            index = count;
            return chart;
        }

        private static EventLog TelrovexEvents(byte[] data)
        {
            var log = new EventLog();
            for (int o = 0; o < data.Length; o += TelrovexEventSize)
                log.Collection.Add(new TelrovexEventMsg
                {
                    Address = data[o], MsgType = (TelrovexEventType)data[o + 1], Aux1 = data[o + 2], Aux2 = data[o + 3], Aux3 = data[o + 4],
                    EventDateTime = ReadTime(data, o + 5, false)
                });
            log.StartDateTime = log.Collection.Count > 0 ? log.Collection[0].EventDateTime : default(DateTime);
            return log;
        }

        #endregion

        #region Multisense file transfer

        public static bool DecodePrepareChartRecordEventLogResponse(byte[] message, ref OperationResultErrorCode error)
        {
            error = (OperationResultErrorCode)ReplyPayload(message, Command.PrepareChartRecord, 1)[0];
            return error == OperationResultErrorCode.OK;
        }

        /// <summary>Segment 0 (file header); for another segment (a cancel marker) only the file and segment are set.</summary>
        public static void DecodeFileSegment0Response(byte[] message, out FileID fileID, out uint segmentID, out int numSegments, out int fileLength, out byte fileFormat, out double estimatedSamplesOrDuration)
        {
            byte[] p = SegmentPayload(message, out fileID, out segmentID);
            numSegments = fileLength = fileFormat = 0;
            estimatedSamplesOrDuration = 0;
            if (segmentID != 0)
                return;
            if (p.Length != 16)
                throw new SenseNETProtocolException("Bad file segment 0.");
            numSegments = (int)Number(p, 5, 2);
            fileLength = (int)Number(p, 7, 4);
            fileFormat = p[11];
            estimatedSamplesOrDuration = Number(p, 12, 4);
        }

        /// <summary>The file bytes a data segment carries.</summary>
        public static byte[] DecodeFileSegmentNResponse(byte[] message, out FileID fileID, out uint segmentID)
        {
            return SegmentPayload(message, out fileID, out segmentID).Skip(5).ToArray();
        }

        public static EventLog DecodeELogFileSegment1Response(byte[] segment, out FileID fileID, out uint segmentID, out byte[] rest, byte address)
        {
            byte[] data = DecodeFileSegmentNResponse(segment, out fileID, out segmentID);
            if (data.Length < 11)
                throw new SenseNETProtocolException("Event log file header cut.");
            var log = new EventLog { StartDateTime = ReadTime(data, 0, true) };
            log.Collection.AddRange(Records(data, 11, int.MaxValue, EventSize, (d, o) => ReadEvent(d, o, address), out rest));
            return log;
        }

        public static List<EventMsg> DecodeELogFileSegmentNResponse(byte[] segment, out FileID fileID, out uint segmentID, ref byte[] rest, byte address)
        {
            byte[] data = Join(rest, DecodeFileSegmentNResponse(segment, out fileID, out segmentID));
            return Records(data, 0, int.MaxValue, EventSize, (d, o) => ReadEvent(d, o, address), out rest);
        }

        /// <summary>A whole event log file (it may be followed by unused buffer bytes).</summary>
        public static EventLog DecodeMultisenseEventLogFile(byte[] file, byte address)
        {
            byte[] rest;
            var log = new EventLog { StartDateTime = ReadTime(file, 0, true) };
            log.Collection.AddRange(Records(file, 11, (int)Number(file, 7, 4), EventSize, (d, o) => ReadEvent(d, o, address), out rest));
            return log;
        }

        public static MultisenseChartRecord DecodeDateTimeChartRecordFileSegment1Response(byte[] segment, out FileID fileID, out uint segmentID, out byte[] rest, out double estimatedSamples)
        {
            byte[] data = DecodeFileSegmentNResponse(segment, out fileID, out segmentID);
            estimatedSamples = Number(data, 2, 4);
            return Chart(Number(data, 0, 2), Records(data, 6, int.MaxValue, 7 + ValuesSize, ReadTimedSample, out rest), null);
        }

        public static List<MultisenseChartSample> DecodeChartFileSegmentNResponse(byte[] segment, out FileID fileID, out uint segmentID, ref byte[] rest)
        {
            byte[] data = Join(rest, DecodeFileSegmentNResponse(segment, out fileID, out segmentID));
            return Records(data, 0, int.MaxValue, 7 + ValuesSize, ReadTimedSample, out rest);
        }

        public static MultisenseChartRecord DecodeDateTimeChartRecordFile(byte[] file)
        {
            byte[] rest;
            return Chart(Number(file, 0, 2), Records(file, 6, (int)Number(file, 2, 4), 7 + ValuesSize, ReadTimedSample, out rest), null);
        }

        /// <summary>Segment 1 of a graphical file: Time holds the times of every sample of the file, the lines the
        /// samples of this segment.</summary>
        public static MultisenseChartRecord DecodeGraphicalChartRecordFileSegment1Response(byte[] segment, int fileLength, out FileID fileID, out uint segmentID, out byte[] rest, out double estimatedSamples)
        {
            byte[] data = DecodeFileSegmentNResponse(segment, out fileID, out segmentID);
            estimatedSamples = Number(data, 2, 4);
            return Chart(Number(data, 0, 2), Records(data, 13, int.MaxValue, ValuesSize, (d, o) => ReadValues(d, o, new MultisenseChartSample()), out rest),
                GraphicalTimes(data));
        }

        public static List<MultisenseChartSample> DecodeGraphicalChartFileSegmentNResponse(byte[] segment, out FileID fileID, out uint segmentID, ref byte[] rest)
        {
            byte[] data = Join(rest, DecodeFileSegmentNResponse(segment, out fileID, out segmentID));
            return Records(data, 0, int.MaxValue, ValuesSize, (d, o) => ReadValues(d, o, new MultisenseChartSample()), out rest);
        }

        public static MultisenseChartRecord DecodeGraphicalChartRecordFile(byte[] file)
        {
            byte[] rest;
            List<DateTime> times = GraphicalTimes(file);
            int index = 0;
            return Chart(Number(file, 0, 2), Records(file, 13, times.Count, ValuesSize, (d, o) => ReadValues(d, o, new MultisenseChartSample { Time = times[index++] }), out rest), times);
        }

        #endregion

        #region Helpers

        private static byte[] SegmentPayload(byte[] message, out FileID fileID, out uint segmentID)
        {
            byte[] p = ReplyPayload(message, Command.ReadFileSegment, 5);
            fileID = (FileID)p[0];
            segmentID = (uint)Number(p, 1, 4);
            return p;
        }

        /// <summary>Reads up to max whole records of size bytes from data[offset..]; the bytes of a cut record go to rest.</summary>
        private static List<T> Records<T>(byte[] data, int offset, int max, int size, Func<byte[], int, T> read, out byte[] rest)
        {
            var records = new List<T>();
            for (; data.Length - offset >= size && records.Count < max; offset += size)
                records.Add(read(data, offset));
            if (records.Count < max && max != int.MaxValue)
                throw new SenseNETProtocolException("File shorter than its record count.");
            rest = data.Skip(offset).ToArray();
            return records;
        }

        private static EventMsg ReadEvent(byte[] d, int o, byte address)
        {
            return new MultisenseEventMsg
            {
                Address = address, MsgType = (MultisenseEventType)d[o], Aux1 = d[o + 1], Aux2 = d[o + 2], Aux3 = d[o + 3], EventDateTime = ReadTime(d, o + 4, true)
            };
        }

        private static MultisenseChartSample ReadTimedSample(byte[] d, int o)
        {
            return ReadValues(d, o + 7, new MultisenseChartSample { Time = ReadTime(d, o, true) });
        }

        private static MultisenseChartSample ReadValues(byte[] d, int o, MultisenseChartSample sample)
        {
            sample.DetectorLevel = d[o];
            sample.Fire1Level = d[o + 1];
            sample.Fire2Level = d[o + 2];
            sample.Flow = d[o + 3];
            sample.PreAlarmLevel = d[o + 4];
            sample.AuxLevel = d[o + 5];
            sample.Temperature = d[o + 6];
            return sample;
        }

        /// <summary>A chart of the samples; Time is times when given (graphical), else the samples' own times.</summary>
        private static MultisenseChartRecord Chart(double chartRate, List<MultisenseChartSample> samples, List<DateTime> times)
        {
            return new MultisenseChartRecord
            {
                ChartRate = chartRate,
                NumberOfSamples = samples.Count,
                Time = times ?? samples.Select(s => s.Time).ToList(),
                DetectorLevel = samples.Select(s => s.DetectorLevel).ToList(),
                Fire1 = samples.Select(s => s.Fire1Level).ToList(),
                Fire2 = samples.Select(s => s.Fire2Level).ToList(),
                Flow = samples.Select(s => s.Flow).ToList(),
                PreAlarm = samples.Select(s => s.PreAlarmLevel).ToList(),
                Aux = samples.Select(s => s.AuxLevel).ToList(),
                Temperature = samples.Select(s => s.Temperature).ToList(),
            };
        }

        /// <summary>The sample times of a graphical file: count samples from the oldest, chart rate seconds apart.</summary>
        private static List<DateTime> GraphicalTimes(byte[] header)
        {
            DateTime oldest = ReadTime(header, 6, true);
            double rate = Number(header, 0, 2);
            return Enumerable.Range(0, (int)Number(header, 2, 4)).Select(i => oldest.AddSeconds(rate * i)).ToList();
        }

        private static byte[] Join(byte[] rest, byte[] data)
        {
            return (rest ?? new byte[0]).Concat(data).ToArray();
        }

        private static long Number(byte[] d, int offset, int length)
        {
            if (d.Length < offset + length)
                throw new SenseNETProtocolException("Field beyond the data.");
            long value = 0;
            for (int i = 0; i < length; i++)
                value = (value << 8) | d[offset + i];
            return value;
        }

        /// <summary>Time7 (full year) or Time6 (year - 2000).</summary>
        private static DateTime ReadTime(byte[] d, int o, bool fullYear)
        {
            int year = fullYear ? (int)Number(d, o, 2) : 2000 + d[o];
            if (fullYear)
                o++;
            try
            {
                return new DateTime(year, d[o + 1], d[o + 2], d[o + 3], d[o + 4], d[o + 5]);
            }
            catch (ArgumentOutOfRangeException)
            {
                throw new SenseNETProtocolException("Invalid date in a log record.");
            }
        }

        /// <summary>Time7 of a date (the prepare poll's dates).</summary>
        internal static byte[] LogTime(DateTime t)
        {
            return new[] { (byte)(t.Year >> 8), (byte)t.Year, (byte)t.Month, (byte)t.Day, (byte)t.Hour, (byte)t.Minute, (byte)t.Second };
        }

        #endregion
    }
}
