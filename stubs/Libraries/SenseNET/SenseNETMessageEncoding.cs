// Stand-in for the SenseNET library's poll encoders, written from the callers in 001_RemoteModel
// (wire layout: see SenseNETProtocol.cs); the other encoders are in the SenseNETMessageEncoding.*.cs files.

namespace SenseNET
{
    public static partial class SenseNETMessageEncoding
    {
        /// <summary>Short poll: '@', 0x80+address, checksum, CR (no command byte, no payload).</summary>
        public static byte[] CreateShortPoll(byte address)
        {
            return SenseNETFrame.Build((byte)StartChar.Short, address, null, null);
        }
    }
}
