// Stand-in for the SenseNET library's device command encoders (reset, isolate, execute operation, programmed
// isolate, latch relays), written from the callers in 001_RemoteModel (wire layout: see SenseNETProtocol.cs).
// The device answers none of these polls; the operations finish once the poll is sent.

namespace SenseNET
{
    public static partial class SenseNETMessageEncoding
    {
        /// <summary>Reset poll: '>' addr 'X', no payload; address 0 resets every device.</summary>
        public static byte[] CreateResetPoll(byte address)
        {
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.Reset, null);
        }

        /// <summary>Command-module reset: '>' broadcast (address 0) 'Z', no payload; every command module resets.</summary>
        public static byte[] CreateCommandModuleResetPoll()
        {
            return SenseNETFrame.Build((byte)StartChar.Poll, 0, Command.CommandModuleReset, null);
        }

        /// <summary>Execute operation: '>' addr 'x' [operation id].</summary>
        public static byte[] CreateExecuteOperationPoll(byte address, ExecuteOperationID operation)
        {
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.ExecuteOperation, new[] { (byte)operation });
        }

        /// <summary>Programmed isolate on or off: '>' addr 'I' [1 = on, 0 = off].</summary>
        public static byte[] CreateProgrammedIsolatePoll(byte address, bool programmedIsolate)
        {
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.ProgrammedIsolate, new[] { programmedIsolate ? (byte)1 : (byte)0 });
        }

        /// <summary>Isolate or de-isolate: '>' addr 'J' [1 = isolate, 0 = de-isolate].</summary>
        public static byte[] CreateIsolatePoll(byte address, bool isolate)
        {
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.Isolate, new[] { isolate ? (byte)1 : (byte)0 });
        }

        /// <summary>Latch relays: '>' addr 'L' [relay bits, as BasicStatusFlags: Fire1 01, Fire2 02, PreAlarm 04,
        /// Aux 08, GeneralFault 10]; a set bit latches that relay on.</summary>
        public static byte[] CreateLatchRelaysPoll(byte address, DeviceRelays relays)
        {
            BasicStatusFlags bits = (relays.Fire1Alarm ? BasicStatusFlags.FireAlarm1 : 0) | (relays.Fire2Alarm ? BasicStatusFlags.FireAlarm2 : 0)
                | (relays.PreAlarm ? BasicStatusFlags.PreAlarm : 0) | (relays.AuxAlarm ? BasicStatusFlags.AuxAlarm : 0)
                | (relays.GeneralFault ? BasicStatusFlags.Fault : 0);
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.LatchRelays, new[] { (byte)bits });
        }
    }
}
