// Stand-in for the SenseNET library's reply decoders, written from the callers in 001_RemoteModel
// (wire layout: see SenseNETProtocol.cs); the other decoders are in the SenseNETMessageDecoding.*.cs files.

namespace SenseNET
{
    public static partial class SenseNETMessageDecoding
    {
        /// <summary>True for a short poll (5 bytes) or short response (11 bytes): start byte '@', no command byte.</summary>
        public static bool IsShortPollOrShortResponse(byte[] message)
        {
            return message != null && message.Length >= 1 && message[0] == (byte)StartChar.Short && (message.Length == 5 || message.Length == 11);
        }

        /// <summary>Short response payload: status flags, fault byte, bargraph (0..255).</summary>
        public static void DecodeShortResponse(byte[] message, out BasicStatusFlags status, out byte faults, out byte bargraph)
        {
            if (message == null || message.Length != 11 || message[0] != (byte)StartChar.Short)
                throw new SenseNETProtocolException("Not a short response.");
            byte[] payload = SenseNETFrame.Payload(message);
            status = (BasicStatusFlags)payload[0];
            faults = payload[1];
            bargraph = payload[2];
        }

        /// <summary>The stand-in's command modules send no special messages.</summary>
        public static bool IsCommandModuleSpecialMessage(byte[] message)
        {
            return false;
        }

        /// <summary>Payload of a reply carrying the command, at least minLength bytes long.</summary>
        private static byte[] ReplyPayload(byte[] message, Command command, int minLength)
        {
            if (SenseNETDecodingTools.DecodeMessageType(message) != command)
                throw new SenseNETProtocolException("Not a " + command + " reply.");
            byte[] payload = SenseNETFrame.Payload(message);
            if (payload.Length < minLength)
                throw new SenseNETProtocolException("Short " + command + " reply.");
            return payload;
        }
    }
}
