// Device stand-in: a detector's live state (level, alarm and fault state, histogram) that the histogram, status,
// status flags and short poll replies report (Bus.Live.cs). The alarm thresholds are the device's settings
// (SimDevice.Settings.cs: Levels).
using System;
using System.Collections.Generic;
using System.Linq;
using SenseNET;

namespace DeviceStandIn
{
    public partial class SimDevice
    {
        /// <summary>Width of a histogram class, in percent of the range; 20 classes cover 0..100 %.</summary>
        public const int ClassWidth = 5;
        /// <summary>How many of the latest samples the fast histogram holds.</summary>
        public const int FastSamples = 16;

        private static readonly int[] Ripple = { 0, 1, 3, 2, 4, 1, -1, 2 };
        private int _tick;

        /// <summary>Smoke seen by the detector, in percent; the level rides on it with a small ripple.</summary>
        public int Smoke { get; set; }
        /// <summary>Level of the latest sample, in percent (0..100).</summary>
        public int Level { get; private set; }
        /// <summary>Fault state; any fault also sets the Fault bit of the status byte.</summary>
        public FaultFlags Faults { get; set; }
        /// <summary>Air flow in percent of nominal.</summary>
        public int Flow { get; set; }
        /// <summary>Aspirator speed and filter life, in percent; flow limits in percent of nominal.</summary>
        public byte BlowerSpeed { get; set; }
        public byte FilterLife { get; set; }
        public byte FlowLowLimit { get; set; }
        public byte FlowHighLimit { get; set; }
        /// <summary>Temperature in tenths of a degree.</summary>
        public int Temperature { get; set; }
        /// <summary>Samples per histogram class since power-up (slow histogram).</summary>
        public int[] Classes { get; private set; }
        /// <summary>The latest samples, oldest first (fast histogram).</summary>
        public Queue<int> Recent { get; private set; }

        /// <summary>Command modules and displays have no sensor.</summary>
        public bool IsDetector
        {
            get { return Type != DeviceType.TelrovexCommandModule && Type != DeviceType.CommandModuleClassic && Type != DeviceType.APIC && Type < DeviceType.Display; }
        }

        /// <summary>Alarm bits of the latest level against the thresholds; a threshold of 0 is off.</summary>
        public BasicStatusFlags Alarm
        {
            get
            {
                BasicStatusFlags alarm = BasicStatusFlags.None;
                if (!IsDetector) return alarm;
                DeviceLevels levels = Levels;
                if (Reached(levels.Fire1Level)) alarm |= BasicStatusFlags.FireAlarm1;
                if (Reached(levels.Fire2Level)) alarm |= BasicStatusFlags.FireAlarm2;
                if (Reached(levels.PreAlarmLevel)) alarm |= BasicStatusFlags.PreAlarm;
                if (Reached(levels.AuxLevel)) alarm |= BasicStatusFlags.AuxAlarm;
                return alarm;
            }
        }

        private bool Reached(byte threshold)
        {
            return threshold != 0 && Level >= threshold;
        }

        /// <summary>Status byte of the short response: the alarm bits, the alarms latched until a reset (SimDevice.Commands.cs)
        /// and Fault while a fault is set.</summary>
        public BasicStatusFlags Status
        {
            get { return Alarm | LatchedAlarms | (Faults != FaultFlags.NONE ? BasicStatusFlags.Fault : BasicStatusFlags.None); }
        }

        partial void InitLive()
        {
            Smoke = IsDetector ? 10 + Address : 0;
            Flow = IsDetector ? 50 : 0;
            BlowerSpeed = 50;
            FilterLife = 100;
            FlowLowLimit = 20;
            FlowHighLimit = 80;
            Temperature = 215;
            Classes = new int[100 / ClassWidth];
            Recent = new Queue<int>();
            Level = Smoke;
        }

        /// <summary>Takes a new sample: the level follows the smoke with a fixed ripple and goes into both histograms.</summary>
        public void Sample()
        {
            if (!IsDetector) return;
            Level = Math.Max(0, Math.Min(100, Smoke + Ripple[_tick++ % Ripple.Length]));
            Classes[Math.Min(Level / ClassWidth, Classes.Length - 1)]++;
            Recent.Enqueue(Level);
            if (Recent.Count > FastSamples)
                Recent.Dequeue();
        }

        /// <summary>Share of each class in the samples, in hundredths of a percent.</summary>
        public int[] Shares(IEnumerable<int> classCounts)
        {
            int[] counts = classCounts.ToArray();
            int total = Math.Max(1, counts.Sum());
            return counts.Select(c => c * 10000 / total).ToArray();
        }

        /// <summary>The fast histogram: the latest samples counted per class.</summary>
        public int[] FastClasses()
        {
            int[] counts = new int[Classes.Length];
            foreach (int level in Recent)
                counts[Math.Min(level / ClassWidth, counts.Length - 1)]++;
            return counts;
        }
    }
}
