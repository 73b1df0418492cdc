// Stand-in for the SenseNET library's event log and chart record poll encoders (Telrovex one-message reads, Multisense
// prepare and file segment polls, erase polls), written from the callers in 001_RemoteModel.
// Payload layouts: see SenseNETMessageDecoding.Logs.cs.
using System;
using System.Collections.Generic;

namespace SenseNET
{
    public static partial class SenseNETMessageEncoding
    {
        /// <summary>Telrovex event log poll: '>' addr 'E', no payload for the whole log, or [first entry 2].</summary>
        public static byte[] CreateTelrovexEventLogPoll(byte address, int? index)
        {
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.ReqEventLog, index.HasValue ? new[] { (byte)(index.Value >> 8), (byte)index.Value } : null);
        }

        /// <summary>Telrovex chart record poll: '>' addr 'K', no payload.</summary>
        public static byte[] CreateTelrovexChartRecordPoll(byte address)
        {
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.ReqTelrovexChartRecord, null);
        }

        /// <summary>Prepares the event log file: the whole log (no dates) or the events between the dates.</summary>
        public static byte[] CreatePrepareEventLogPoll(byte address, DateTime? endDate, DateTime? startDate)
        {
            return PreparePoll(address, FileID.EventLog, endDate.HasValue ? ChartMode.DateTimePeriod : ChartMode.AllRecords, endDate, startDate, 0);
        }

        /// <summary>Prepares the event log file with the newest numberEvents events.</summary>
        public static byte[] CreatePrepareEventLogPoll(byte address, int numberEvents)
        {
            return PreparePoll(address, FileID.EventLog, ChartMode.NumberRecords, null, null, numberEvents);
        }

        /// <summary>Prepares the chart record file (the graphical file for GraphicalChartRecord); dates and count as the mode needs.</summary>
        public static byte[] CreatePrepareChartRecordPoll(byte address, ChartMode mode, DateTime? endDate, DateTime? startDate, int numberSamples)
        {
            return PreparePoll(address, mode == ChartMode.GraphicalChartRecord ? FileID.GraphicalChartRecord : FileID.ChartRecord, mode, endDate, startDate, numberSamples);
        }

        /// <summary>Reads one segment of a prepared file: '>' addr 'R' [file id][segment 4]; a cancel marker as segment stops the transfer.</summary>
        public static byte[] CreateFileSegmentPoll(byte address, FileID fileID, uint segmentID)
        {
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.ReadFileSegment,
                new[] { (byte)fileID, (byte)(segmentID >> 24), (byte)(segmentID >> 16), (byte)(segmentID >> 8), (byte)segmentID });
        }

        /// <summary>Erase event log poll: '>' addr 'e', no payload.</summary>
        public static byte[] CreateEraseEventLogPoll(byte address)
        {
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.EraseEventLog, null);
        }

        /// <summary>Erase chart record poll: '>' addr 'k', no payload.</summary>
        public static byte[] CreateEraseChartRecordPoll(byte address)
        {
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.EraseChartRecord, null);
        }

        /// <summary>'>' addr 'C' [file id][mode][end date 7][start date 7][count 4]; an absent date is seven zero bytes.</summary>
        private static byte[] PreparePoll(byte address, FileID fileID, ChartMode mode, DateTime? endDate, DateTime? startDate, int count)
        {
            var payload = new List<byte> { (byte)fileID, (byte)mode };
            payload.AddRange(endDate.HasValue ? SenseNETMessageDecoding.LogTime(endDate.Value) : new byte[7]);
            payload.AddRange(startDate.HasValue ? SenseNETMessageDecoding.LogTime(startDate.Value) : new byte[7]);
            payload.AddRange(new[] { (byte)(count >> 24), (byte)(count >> 16), (byte)(count >> 8), (byte)count });
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.PrepareChartRecord, payload.ToArray());
        }
    }
}
