// Device stand-in: the event log and the timed chart samples each device keeps, and the files the prepare poll makes
// of them (served by Bus.Logs.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using SenseNET;

namespace DeviceStandIn
{
    /// <summary>One event log entry: the event type byte (Telrovex or Multisense numbering), three aux bytes, the time.</summary>
    public class SimEvent
    {
        public byte Type { get; set; }
        public byte Aux1 { get; set; }
        public byte Aux2 { get; set; }
        public byte Aux3 { get; set; }
        public DateTime Time { get; set; }
    }

    /// <summary>One chart sample: Values = detector level, fire1, fire2, flow (flow1), prealarm, aux, temperature, flow2,
    /// flow3, flow4.</summary>
    public class SimSample
    {
        public DateTime Time { get; set; }
        public byte[] Values { get; set; }
    }

    public partial class SimDevice
    {
        /// <summary>Event log, oldest first.</summary>
        public List<SimEvent> Events { get; private set; }
        /// <summary>Chart samples, oldest first, ChartRate seconds apart.</summary>
        public List<SimSample> Samples { get; private set; }
        public int ChartRate { get; set; }
        /// <summary>Start time of the event log (the event log file header).</summary>
        public DateTime LogStart { get; set; }
        /// <summary>Files made by the last prepare poll for each file id, dropped on a cancel.</summary>
        public Dictionary<FileID, byte[]> PreparedFiles { get; private set; }
        /// <summary>Segments served so far (cancel markers not counted).</summary>
        public int SegmentsServed { get; set; }

        /// <summary>The traces a Telrovex chart record carries for this device type.</summary>
        public TelrovexChartRecord.SampleType ChartTraces
        {
            get
            {
                if (Type == DeviceType.VESDAHSSD2)
                    return TelrovexChartRecord.SampleType.FlowQuad;
                return Type == DeviceType.StratosNano || Type == DeviceType.Nano ? TelrovexChartRecord.SampleType.Fire : TelrovexChartRecord.SampleType.FlowSingle;
            }
        }

        partial void InitLogs()
        {
            LogStart = new DateTime(2024, 3, 1, 8, 0, 0).AddMinutes(Address);
            ChartRate = 10;
            Events = Enumerable.Range(0, 12).Select(i => new SimEvent
            {
                Type = (byte)((3 * i + Address) % 20), Aux1 = Address, Aux2 = (byte)i, Aux3 = (byte)(7 * i), Time = LogStart.AddHours(i)
            }).ToList();
            Samples = Enumerable.Range(0, 60).Select(i => new SimSample
            {
                Time = LogStart.AddSeconds(ChartRate * i), Values = Enumerable.Range(1, 10).Select(k => (byte)((i * k + 3 * Address) % 100)).ToArray()
            }).ToList();
            PreparedFiles = new Dictionary<FileID, byte[]>();
        }
    }
}
