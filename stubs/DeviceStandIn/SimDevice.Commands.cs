// Device stand-in: the device state the command polls change (reset, isolate, execute operation, programmed
// isolate, latch relays). Status and settings replies read these members.
using SenseNET;

namespace DeviceStandIn
{
    public partial class SimDevice
    {
        /// <summary>Alarm bits held latched (FireAlarm1, FireAlarm2, PreAlarm, AuxAlarm) until a reset clears them.</summary>
        public BasicStatusFlags LatchedAlarms { get; set; }
        public bool Isolated { get; set; }
        public bool PipeCalibration { get; set; }
        public bool FastLearn { get; set; }
        public bool ProgrammedIsolate { get; set; }
        /// <summary>Relays latched on, as BasicStatusFlags bits (Fault = general fault relay); a reset clears them.</summary>
        public BasicStatusFlags LatchedRelays { get; set; }
        /// <summary>Resets received, device and command-module resets alike.</summary>
        public int Resets { get; set; }

        /// <summary>Clears the alarms and the latched relays.</summary>
        public void Reset()
        {
            LatchedAlarms = BasicStatusFlags.None;
            LatchedRelays = BasicStatusFlags.None;
            Resets++;
        }
    }
}
