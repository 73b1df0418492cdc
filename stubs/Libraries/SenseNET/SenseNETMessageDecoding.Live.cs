// Stand-in for the SenseNET library's live-reading reply decoders, written from the callers in 001_RemoteModel.
//
// Payload layouts (the stand-in's own; numbers big-endian; levels in percent of the detector's range):
// - Histogram reply '<' addr 'H': [period 1: 0 day, 1 night][fast learn 1][alarm factor 1][detector level 1][fire1 1]
//   [fire2 1][pre-alarm 1][aux 1][mean 1: 0..255 scale][variance 2: hundredths][obscuration 2: hundredths, passed on
//   raw][class width 2: hundredths][classes N 1][fast classes N values][slow classes N values]. A class value is the share of samples in the
//   class: one byte in whole percent, or on a U3 detector two bytes in hundredths of a percent. The decoder gives every
//   class in hundredths.
// - Status reply [TypeID] addr 'S' (first byte a status TypeID instead of '<'): [status flags 1: StatusFlagsCode]
//   [bargraph 1: 0..255][blower speed 1][day/night 1: 1 night][learning 1: StatusLearning][fast learn time 1]
//   [filter status 1][detector level 2][corrected level 2][fire1 2][fire2 2][pre-alarm 2][aux 2][flow 2][flow low limit 2]
//   [flow high limit 2] (all hundredths)[temperature 2: signed tenths of a degree][drift 2: signed].
// - Status flags reply '<' addr 'G' and network status flags reply '<' addr 'N':
//   [alarms 1: AlarmFlags][faults 1: FaultFlags][warnings 1: WarningFlags][setup 1: SetupFlags].
using System;

namespace SenseNET
{
    public static partial class SenseNETMessageDecoding
    {
        public static DeviceHistogram DecodeHistogramResponse(byte[] message, bool isDeviceTypeU3)
        {
            byte[] p = ReplyPayload(message, Command.ReqHistogram, 16);
            int classes = p[15], width = isDeviceTypeU3 ? 2 : 1;
            if (p.Length != 16 + 2 * classes * width)
                throw new SenseNETProtocolException("Histogram reply of " + p.Length + " bytes for " + classes + " classes.");
            var histogram = new DeviceHistogram
            {
                Period = p[0] == 1,
                FastLearn = p[1],
                AlarmFactor = p[2],
                DetectorLevel = p[3],
                Fire1 = p[4],
                Fire2 = p[5],
                PreAlarm = p[6],
                AuxAlarm = p[7],
                Mean = p[8],
                Variance = LiveWord(p, 9) / 100d,
                Obscuration = LiveWord(p, 11),
                WidthClasses = LiveWord(p, 13) / 100d,
                NumClasses = classes,
                FastHistogramClass = new int[classes],
                SlowHistogramClass = new int[classes],
            };
            for (int i = 0; i < classes; i++)
            {
                int fast = 16 + i * width, slow = fast + classes * width;
                histogram.FastHistogramClass[i] = isDeviceTypeU3 ? LiveWord(p, fast) : p[fast] * 100;
                histogram.SlowHistogramClass[i] = isDeviceTypeU3 ? LiveWord(p, slow) : p[slow] * 100;
            }
            return histogram;
        }

        /// <summary>Status of a Multisense detector; null when the first byte is not a status TypeID.</summary>
        public static DeviceStatus DecodeStatusResponse(byte[] message)
        {
            if (message == null || message.Length == 0 || message[0] == 0 || !Enum.IsDefined(typeof(TypeID), message[0]))
                return null;
            byte[] p = ReplyPayload(message, Command.GetStatus, 29);
            return new DeviceStatus
            {
                StatusFlags = (StatusFlagsCode)p[0],
                Bargraph = p[1],
                BlowerSpeed = p[2],
                DayNight = p[3] == 1,
                LearningPeriod = (StatusLearning)p[4],
                FastLearnTime = p[5],
                FilterStatus = p[6],
                DetectorLevel = LiveWord(p, 7) / 100d,
                CorrectedLevel = LiveWord(p, 9) / 100d,
                Fire1Level = LiveWord(p, 11) / 100d,
                Fire2Level = LiveWord(p, 13) / 100d,
                PreAlarmLevel = LiveWord(p, 15) / 100d,
                AuxLevel = LiveWord(p, 17) / 100d,
                Flow = LiveWord(p, 19) / 100d,
                FlowLowLimit = LiveWord(p, 21) / 100d,
                FlowHighLimit = LiveWord(p, 23) / 100d,
                Temperature = (short)LiveWord(p, 25) / 10d,
                Drift = (short)LiveWord(p, 27),
                StatusReceived = true,
            };
        }

        public static DeviceStatusFlags DecodeGetStatusFlagsResponse(byte[] message)
        {
            return StatusFlags(ReplyPayload(message, Command.GetStatusFlags, 4));
        }

        public static DeviceStatusFlags DecodeGetNetworkStatusFlagsResponse(byte[] message)
        {
            return StatusFlags(ReplyPayload(message, Command.GetNetworkStatusFlags, 4));
        }

        private static DeviceStatusFlags StatusFlags(byte[] p)
        {
            return new DeviceStatusFlags { AlarmsFlags = (AlarmFlags)p[0], FaultsFlags = (FaultFlags)p[1], WarningsFlags = (WarningFlags)p[2], SetupFlags = (SetupFlags)p[3] };
        }

        private static int LiveWord(byte[] data, int index)
        {
            return (data[index] << 8) | data[index + 1];
        }
    }
}
