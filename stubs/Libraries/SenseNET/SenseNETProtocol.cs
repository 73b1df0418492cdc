// Stand-in for the SenseNET library: framing, validity checks and protocol version, written from the callers in
// 001_RemoteModel and 002_RemoteSW.
//
// SenseNET wire layout (the stand-in's own; every frame, poll or reply):
//   [start][0x80 + address][command byte][payload: each byte as two uppercase ASCII hex digits][checksum: two uppercase ASCII hex digits][CR 0x0D]
// - start: '>' 0x3E poll (PC -> device). Replies: '<' 0x3C StartChar.Response, '=' 0x3D StartChar.BasicResponse (plain
//   acknowledge, usually empty payload), '?' 0x3F StartChar.NackResponse (payload: one error byte), '{' 0x7B
//   StartChar.LongMessage (replies carrying file segments). Status responses start with a TypeID byte (0x21..0x25)
//   instead; DecodeStartChar reports them as StartChar.Response.
// - '@' 0x40 short poll / short response: NO command byte. Short poll: '@', 0x80+addr, checksum, CR (5 bytes). Short
//   response: '@', 0x80+addr, status (BasicStatusFlags), faults (FaultFlags), bargraph (0..255), checksum, CR (11 bytes).
// - command byte: (byte) of the Command member (an ASCII character). A reply carries the command byte the operation
//   checks with IsExpectedMsg(Command.X, ...); synonyms in the enum share a value.
// - checksum: sum of every byte after the start byte and before the checksum, modulo 256.
// - address: the polled device in a poll, the answering device in a reply; 0 = broadcast.
// - A lone 0x00 keep-alive byte may precede a frame on raw (Telrovex) links: IsCompleteMessage keeps it in the frame and
//   ComManager strips it. A 0x00 not followed by a start byte is delivered alone (ComManager makes it an empty message).
// - The payload is hex text, so CR never appears inside a frame: a frame runs from a start byte to the first CR.
// - Payload contents: multi-byte numbers big-endian; strings as ASCII bytes, fixed length where a reader needs it,
//   padded with spaces. SenseNETFrame.Build / SenseNETFrame.Payload make and read frames.
using System;
using System.Globalization;

namespace SenseNET
{
    public static partial class SenseNETProtocol
    {
        private const byte CR = 0x0D;

        /// <summary>Multisense parameter id of the FR1 high/low setting (a change makes the write re-read QueryV3).</summary>
        public static readonly int ConfigFR1FuncID = 0x05;

        /// <summary>Multisense parameter id of the display's TCP/IP settings.</summary>
        public static readonly int ConfigMSDevTCPIPFuncID = (int)ProgrammableParameters.DeviceTCPParameters;

        /// <summary>Protocol version of the connected network, set by SetSenseNETProtocolVersion.</summary>
        public static SenseNETVersion SenseNETProtocolVersion { get; private set; }

        /// <summary>Maps the SNProtocolVersion string of a QueryV3 reply: "Detector" -> Detector; as a number (invariant,
        /// "." decimal point): 2.0 -> PCIProtocol_v2_00, 2.1 -> PCIProtocol_v2_10, 2.2 -> PCIProtocol_v2_20, 3.5 -> Version350,
        /// 3.51 -> Version351, 6.x -> Version6, 7.x -> Version7, 8.x -> Version8; anything else -> Unknown.</summary>
        public static void SetSenseNETProtocolVersion(string version)
        {
            string text = (version ?? string.Empty).Trim();
            decimal number;
            if (string.Equals(text, "Detector", StringComparison.OrdinalIgnoreCase))
                SenseNETProtocolVersion = SenseNETVersion.Detector;
            else if (!decimal.TryParse(text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out number))
                SenseNETProtocolVersion = SenseNETVersion.Unknown;
            else if (number == 2.0m) SenseNETProtocolVersion = SenseNETVersion.PCIProtocol_v2_00;
            else if (number == 2.1m) SenseNETProtocolVersion = SenseNETVersion.PCIProtocol_v2_10;
            else if (number == 2.2m) SenseNETProtocolVersion = SenseNETVersion.PCIProtocol_v2_20;
            else if (number == 3.5m) SenseNETProtocolVersion = SenseNETVersion.Version350;
            else if (number == 3.51m) SenseNETProtocolVersion = SenseNETVersion.Version351;
            else if (decimal.Truncate(number) == 6) SenseNETProtocolVersion = SenseNETVersion.Version6;
            else if (decimal.Truncate(number) == 7) SenseNETProtocolVersion = SenseNETVersion.Version7;
            else if (decimal.Truncate(number) == 8) SenseNETProtocolVersion = SenseNETVersion.Version8;
            else SenseNETProtocolVersion = SenseNETVersion.Unknown;
        }

        /// <summary>True for a start character or status TypeID byte.</summary>
        internal static bool IsStartByte(byte b)
        {
            return b != 0 && (Enum.IsDefined(typeof(StartChar), b) || Enum.IsDefined(typeof(TypeID), b));
        }

        /// <summary>Takes the first frame out of a byte stream: skips to a start byte (or a 0x00 keep-alive) and takes up to
        /// and including the first CR. False when no complete frame is there; rest then holds the bytes worth keeping.</summary>
        public static bool IsCompleteMessage(byte[] buffer, out byte[] message, out byte[] rest)
        {
            message = null;
            buffer = buffer ?? new byte[0];
            int start = 0;
            while (start < buffer.Length && buffer[start] != 0x00 && !IsStartByte(buffer[start]))
                start++;
            if (start == buffer.Length)
            {
                rest = new byte[0];
                return false;
            }
            int end;
            if (buffer[start] == 0x00 && (start + 1 == buffer.Length || !IsStartByte(buffer[start + 1])))
                end = start;
            else
            {
                end = Array.IndexOf(buffer, CR, start);
                if (end < 0)
                {
                    rest = Slice(buffer, start, buffer.Length - start);
                    return false;
                }
            }
            message = Slice(buffer, start, end - start + 1);
            rest = Slice(buffer, end + 1, buffer.Length - end - 1);
            return true;
        }

        private static byte[] Slice(byte[] buffer, int index, int count)
        {
            byte[] part = new byte[count];
            Array.Copy(buffer, index, part, 0, count);
            return part;
        }

        /// <summary>Known start byte, address byte >= 0x80, whole number of hex payload bytes, matching checksum, final CR.</summary>
        public static bool IsValidMsg(byte[] message)
        {
            if (message == null || message.Length < 5 || !IsStartByte(message[0]) || message[1] < 0x80 || message[message.Length - 1] != CR)
                return false;
            int sum = 0;
            for (int i = 1; i < message.Length - 3; i++)
                sum += message[i];
            try
            {
                SenseNETFrame.Payload(message);
                return SenseNETFrame.ReadHex(message, message.Length - 3) == (byte)sum;
            }
            catch (SenseNETProtocolException)
            {
                return false;
            }
        }

        /// <summary>True when the message is a reply (not a poll or short frame) carrying the command byte from the address.</summary>
        public static bool IsExpectedMsg(Command command, byte address, byte[] message)
        {
            return message != null && message.Length >= 6 && message[0] != (byte)StartChar.Poll && message[0] != (byte)StartChar.Short
                && message[2] == (byte)command && IsExpectedAddress(address, message);
        }

        /// <summary>True when the message comes from (or goes to) the address.</summary>
        public static bool IsExpectedAddress(byte address, byte[] message)
        {
            return message != null && message.Length >= 2 && message[1] == (byte)(0x80 + address);
        }
    }
}
