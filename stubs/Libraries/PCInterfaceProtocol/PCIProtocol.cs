// Stand-in for the outside PCInterfaceProtocol library: the PCI session framing that wraps SenseNET
// messages on Multisense links (USB, Ethernet). Written from its callers in ComManager alone.
//
// PCI frame layout (both directions):
//   [STX 0x02][type: (byte)Command][length: 2 bytes, big-endian][payload: length bytes][checksum][ETX 0x03]
//   checksum = sum of the type, length and payload bytes, modulo 256.
// Payloads:
//   OpenSession                      PC -> device   1 byte: (byte)SessionAccessLevel
//   CommunicationSessionStarted      device -> PC   3 bytes: display address, display type, PCI version
//   CloseSession, Heartbeat, Listen, StopListen, Acknoledge        empty
//   SendCommand                      PC -> device   one whole SenseNET frame
//   SendMsgBetweenCompatibleDevices  device -> PC   one whole SenseNET frame
//   Nack                             device -> PC   1 byte: (byte)NACKErrorCode
using System;

namespace PCInterfaceProtocol
{
    /// <summary>
    /// PCI message types; the value is the type byte of the frame.
    /// </summary>
    public enum Command : byte
    {
        OpenSession = 0x01,
        CommunicationSessionStarted = 0x02,
        CloseSession = 0x03,
        Heartbeat = 0x04,
        Listen = 0x05,
        StopListen = 0x06,
        SendCommand = 0x10,
        SendMsgBetweenCompatibleDevices = 0x11,
        Acknoledge = 0x20,
        Nack = 0x21
    }

    public enum SessionAccessLevel : byte
    {
        Technician = 0x02
    }

    /// <summary>
    /// Error byte of a PCI NACK.
    /// </summary>
    public enum NACKErrorCode : byte
    {
        InvalidPacketValueOrChecksum = 0x01,
        CommunicationSessionInconclusive = 0x02,
        SessionClose = 0x03,
        SessionNotOpen = 0x04,
        SessionException = 0x05,
        ConnectionPending = 0x06,
        ResponseTimeout = 0x07,
        SenseNETTimeout = 0x08,
        SenseNET_Timeout = SenseNETTimeout,
        EOTWaitingTimeout = 0x09,
        GeneralTimeout = 0x0A,
        GeneralInvalidMessage = 0x0B,
        GeneralInvalidMessageField = 0x0C,
        NACK_TIMEOUT = 0x0D,
        NACK_PROTOCOL = 0x0E,
        NACK_SLAVE = 0x0F
    }

    public static class PCIProtocol
    {
        private const byte STX = 0x02;
        private const byte ETX = 0x03;
        /// <summary>STX, type, 2 length bytes, checksum, ETX.</summary>
        private const int Overhead = 6;

        public const byte CurrentPCIVersion = 0x02;

        #region Encoders

        /// <summary>
        /// Builds a whole frame of the given type around the payload.
        /// </summary>
        private static byte[] Create(Command type, params byte[] payload)
        {
            byte[] frame = new byte[payload.Length + Overhead];
            frame[0] = STX;
            frame[1] = (byte)type;
            frame[2] = (byte)(payload.Length >> 8);
            frame[3] = (byte)payload.Length;
            Array.Copy(payload, 0, frame, 4, payload.Length);
            frame[frame.Length - 2] = Checksum(frame, payload.Length);
            frame[frame.Length - 1] = ETX;
            return frame;
        }

        public static byte[] CreateOpenCommunicationSessionMsg(SessionAccessLevel level) { return Create(Command.OpenSession, (byte)level); }
        public static byte[] CreateCloseCommunicationSessionMsg() { return Create(Command.CloseSession); }
        public static byte[] CreateHearbeat() { return Create(Command.Heartbeat); }
        public static byte[] CreateListenMsg() { return Create(Command.Listen); }
        public static byte[] CreateStopListenMsg() { return Create(Command.StopListen); }
        public static byte[] CreateSendCommandMsg(byte[] senseNETMsg) { return Create(Command.SendCommand, senseNETMsg); }

        #endregion

        #region Decoders

        /// <summary>
        /// Takes the first whole frame out of buffer. Bytes before an STX are skipped, and a frame
        /// whose ETX or checksum is wrong is dropped from its STX on. unusedBytes is never null.
        /// </summary>
        public static bool IsCompleteMessage(byte[] buffer, out byte[] message, out byte[] unusedBytes)
        {
            message = null;
            int start = 0;
            while (true)
            {
                start = Array.IndexOf(buffer, STX, start);
                if (start < 0 || buffer.Length - start < Overhead)
                {
                    unusedBytes = start < 0 ? new byte[0] : Slice(buffer, start, buffer.Length - start);
                    return false;
                }
                int length = (buffer[start + 2] << 8) | buffer[start + 3];
                if (buffer.Length - start < length + Overhead)
                {
                    unusedBytes = Slice(buffer, start, buffer.Length - start);
                    return false;
                }
                byte[] frame = Slice(buffer, start, length + Overhead);
                if (frame[frame.Length - 1] == ETX && frame[frame.Length - 2] == Checksum(frame, length))
                {
                    message = frame;
                    unusedBytes = Slice(buffer, start + frame.Length, buffer.Length - start - frame.Length);
                    return true;
                }
                start++;
            }
        }

        public static Command MsgTypeReceived(byte[] message) { return (Command)message[1]; }

        /// <summary>
        /// The payload of any frame; for SendMsgBetweenCompatibleDevices and SendCommand, the SenseNET frame.
        /// </summary>
        public static byte[] DecodeSNMsgReceived(byte[] message) { return Slice(message, 4, message.Length - Overhead); }

        public static void DecodeAcceptedMsg(byte[] message, out byte displayAddress, out byte displayType, out byte protocolVersion)
        {
            displayAddress = message[4];
            displayType = message[5];
            protocolVersion = message[6];
        }

        public static NACKErrorCode DecodeNACKTypeReceived(byte[] message) { return (NACKErrorCode)message[4]; }

        #endregion

        private static byte Checksum(byte[] frame, int payloadLength)
        {
            int sum = 0;
            for (int i = 1; i < payloadLength + 4; i++)
                sum += frame[i];
            return (byte)sum;
        }

        private static byte[] Slice(byte[] source, int offset, int count)
        {
            byte[] result = new byte[count];
            Array.Copy(source, offset, result, 0, count);
            return result;
        }
    }
}
