// Stand-in for the SenseNET library: frame building and payload extraction shared by the encoders, the decoders and
// the device stand-in (wire layout: see SenseNETProtocol.cs).

namespace SenseNET
{
    public static class SenseNETFrame
    {
        /// <summary>Builds [start][0x80+address][command][payload as uppercase hex][checksum hex][CR]. A '@' (short) frame has
        /// no command byte; pass null. The checksum is the sum of every byte after the start byte and before the checksum, mod 256.</summary>
        public static byte[] Build(byte start, byte address, Command? command, byte[] payload)
        {
            payload = payload ?? new byte[0];
            int head = command.HasValue ? 3 : 2;
            byte[] frame = new byte[head + payload.Length * 2 + 3];
            frame[0] = start;
            frame[1] = (byte)(0x80 + address);
            if (command.HasValue)
                frame[2] = (byte)command.Value;
            for (int i = 0; i < payload.Length; i++)
                WriteHex(frame, head + 2 * i, payload[i]);
            int sum = 0;
            for (int i = 1; i < frame.Length - 3; i++)
                sum += frame[i];
            WriteHex(frame, frame.Length - 3, (byte)sum);
            frame[frame.Length - 1] = 0x0D;
            return frame;
        }

        /// <summary>Decoded payload bytes of a frame (no checksum check: see SenseNETProtocol.IsValidMsg).</summary>
        public static byte[] Payload(byte[] frame)
        {
            if (frame == null || frame.Length < 5)
                throw new SenseNETProtocolException("Frame too short.");
            int head = frame[0] == (byte)StartChar.Short ? 2 : 3;
            int hexChars = frame.Length - head - 3;
            if (hexChars < 0 || hexChars % 2 != 0)
                throw new SenseNETProtocolException("Bad frame length.");
            byte[] payload = new byte[hexChars / 2];
            for (int i = 0; i < payload.Length; i++)
                payload[i] = ReadHex(frame, head + 2 * i);
            return payload;
        }

        internal static void WriteHex(byte[] buffer, int index, byte value)
        {
            const string digits = "0123456789ABCDEF";
            buffer[index] = (byte)digits[value >> 4];
            buffer[index + 1] = (byte)digits[value & 0x0F];
        }

        internal static byte ReadHex(byte[] buffer, int index)
        {
            return (byte)((HexDigit(buffer[index]) << 4) | HexDigit(buffer[index + 1]));
        }

        private static int HexDigit(byte c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            throw new SenseNETProtocolException("Invalid hex digit 0x" + c.ToString("X2") + ".");
        }
    }
}
