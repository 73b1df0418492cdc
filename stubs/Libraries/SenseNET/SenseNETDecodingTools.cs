// Stand-in for the SenseNET library's decoding helpers, written from the callers in 001_RemoteModel
// (wire layout: see SenseNETProtocol.cs).
using System;

namespace SenseNET
{
    public static class SenseNETDecodingTools
    {
        /// <summary>Command byte of a frame; Command.None for a short ('@') frame or a message too short to carry one.</summary>
        public static Command DecodeMessageType(byte[] message)
        {
            if (message == null || message.Length < 3 || message[0] == (byte)StartChar.Short)
                return Command.None;
            return (Command)message[2];
        }

        /// <summary>Start character of a frame; a status TypeID byte counts as Response, anything unknown as Unknown.</summary>
        public static StartChar DecodeStartChar(byte[] message)
        {
            if (message == null || message.Length == 0 || message[0] == 0)
                return StartChar.Unknown;
            if (Enum.IsDefined(typeof(TypeID), message[0]))
                return StartChar.Response;
            return Enum.IsDefined(typeof(StartChar), message[0]) ? (StartChar)message[0] : StartChar.Unknown;
        }

        /// <summary>Device address carried by a frame (second byte minus 0x80).</summary>
        public static byte GetDeviceAddress(byte[] message)
        {
            if (message == null || message.Length < 2 || message[1] < 0x80)
                throw new SenseNETProtocolException("No device address in the message.");
            return (byte)(message[1] - 0x80);
        }

        /// <summary>Value of one ASCII hex digit ('0'..'9', 'A'..'F', 'a'..'f').</summary>
        public static byte GetByteFromHexa(byte hexaChar)
        {
            if (hexaChar >= '0' && hexaChar <= '9') return (byte)(hexaChar - '0');
            if (hexaChar >= 'A' && hexaChar <= 'F') return (byte)(hexaChar - 'A' + 10);
            if (hexaChar >= 'a' && hexaChar <= 'f') return (byte)(hexaChar - 'a' + 10);
            throw new SenseNETProtocolException("Invalid hexadecimal digit 0x" + hexaChar.ToString("X2") + ".");
        }
    }
}
