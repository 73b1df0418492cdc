// Device stand-in: answers the live-reading polls (histogram, status, status flags, network status flags, short poll)
// from each detector's live state (SimDevice.Live.cs), and the traffic a listening PC interface hears. Each histogram,
// status, short poll or short response heard takes a new sample first.
// Payload layouts: stubs/Libraries/SenseNET/SenseNETMessageDecoding.Live.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using SenseNET;

namespace DeviceStandIn
{
    public partial class Bus
    {
        /// <summary>Sensitivity the stand-in's detectors report with the histogram, in hundredths of %/m.</summary>
        public const int Sensitivity = 500;

        partial void RegisterLive()
        {
            Handlers[Command.ReqHistogram] = Histogram;
            Handlers[Command.GetStatus] = (d, poll) => d == null || !d.IsDetector || !d.IsMultisense ? null : new[] { StatusReply(d) };
            Handlers[Command.GetStatusFlags] = (d, poll) => d == null ? null : new[] { Reply(d, Command.GetStatusFlags, Flags(new[] { d })) };
            Handlers[Command.GetNetworkStatusFlags] = (d, poll) => d != Head || Kind != BusKind.Multisense ? null
                : new[] { Reply(d, Command.GetNetworkStatusFlags, Flags(Devices.Where(x => x == Head || x.InCluster))) };
            ShortPollHandler = (d, poll) => d == null ? null : new[] { ShortResponse(d) };
        }

        /// <summary>The bus's traffic a listening PC interface hears each second: the short response of each detector.</summary>
        public List<byte[]> Traffic()
        {
            lock (this)
            {
                return Devices.Where(d => d.IsDetector).Select(ShortResponse).ToList();
            }
        }

        /// <summary>'@' addr: status, faults and bargraph of a new sample.</summary>
        private static byte[] ShortResponse(SimDevice d)
        {
            d.Sample();
            return SenseNETFrame.Build((byte)StartChar.Short, d.Address, null, new[] { (byte)d.Status, (byte)d.Faults, (byte)(d.Level * 255 / 100) });
        }

        /// <summary>
        /// '>' addr 'H' (Multisense: one selector byte): the period, levels, spread of the latest samples and both histograms;
        /// a U3 detector sends the class shares in two bytes, others in one (whole percent).
        /// </summary>
        private IEnumerable<byte[]> Histogram(SimDevice d, byte[] poll)
        {
            if (d == null || !d.IsDetector || (SenseNETFrame.Payload(poll).Length == 1) != d.IsMultisense)
                return null;
            d.Sample();
            double mean = d.Recent.Average(), variance = d.Recent.Average(l => (l - mean) * (l - mean));
            bool u3 = d.Type == DeviceType.SN_DEVICE_TYPE_U3;
            DeviceLevels levels = d.Levels;
            // Day period; fast learn as started by a command.
            var data = new List<byte> { 0, (byte)(d.FastLearn ? 1 : 0), levels.AlarmFactor, (byte)d.Level, levels.Fire1Level, levels.Fire2Level, levels.PreAlarmLevel, levels.AuxLevel,
                (byte)Math.Round(mean * 2.55) };
            data.AddRange(Number((int)Math.Round(variance * 100), 2).Concat(Number(Sensitivity, 2)).Concat(Number(SimDevice.ClassWidth * 100, 2)));
            data.Add((byte)d.Classes.Length);
            foreach (int share in d.Shares(d.FastClasses()).Concat(d.Shares(d.Classes)))
                data.AddRange(u3 ? Number(share, 2) : new[] { (byte)(share / 100) });
            return new[] { Reply(d, Command.ReqHistogram, data) };
        }

        /// <summary>[TypeID] addr 'S': the status of a Multisense detector.</summary>
        private static byte[] StatusReply(SimDevice d)
        {
            d.Sample();
            DeviceLevels thresholds = d.Levels;
            byte[] levels = new[] { d.Level, d.Level, thresholds.Fire1Level, thresholds.Fire2Level, thresholds.PreAlarmLevel, thresholds.AuxLevel, d.Flow, d.FlowLowLimit, d.FlowHighLimit }
                .SelectMany(x => Number(x * 100, 2)).ToArray();
            // Pipe calibration and fast learn as started by commands (SimDevice.Commands.cs); day; no drift.
            var data = new byte[] { (byte)(d.PipeCalibration ? StatusFlagsCode.PipeCalibration : StatusFlagsCode.None), (byte)(d.Level * 255 / 100), d.BlowerSpeed, 0,
                (byte)(d.FastLearn ? StatusLearning.FastLearn : StatusLearning.None), 0, d.FilterLife }.Concat(levels).Concat(Number(d.Temperature, 2)).Concat(Number(0, 2));
            var type = d.Type == DeviceType.SN_DEVICE_TYPE_U3 ? TypeID.SN_STATUS_RESPONSE_U3 : TypeID.SN_STATUS_RESPONSE_U2;
            return SenseNETFrame.Build((byte)type, d.Address, Command.GetStatus, data.ToArray());
        }

        /// <summary>Alarm and fault flags of the devices together; no warnings or setup flags.</summary>
        private static byte[] Flags(IEnumerable<SimDevice> devices)
        {
            var alarms = AlarmFlags.NONE;
            var faults = FaultFlags.NONE;
            foreach (SimDevice device in devices)
            {
                alarms |= (AlarmFlags)(device.Alarm & (BasicStatusFlags.FireAlarm1 | BasicStatusFlags.FireAlarm2 | BasicStatusFlags.PreAlarm | BasicStatusFlags.AuxAlarm));
                faults |= device.Faults;
            }
            return new byte[] { (byte)alarms, (byte)faults, 0, 0 };
        }
    }
}
