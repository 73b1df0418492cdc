// Stand-in for the SenseNET library's discovery poll encoders (query V2/V3, network maps, programmable parameters),
// written from the callers in 001_RemoteModel. Payload layouts: see SenseNETMessageDecoding.Discovery.cs.

namespace SenseNET
{
    public static partial class SenseNETMessageEncoding
    {
        /// <summary>Query V2 poll: '>' addr 'Q', no payload.</summary>
        public static byte[] CreateQueryV2Poll(byte address)
        {
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.QueryV2, null);
        }

        /// <summary>Query V3 poll: '>' addr 'V', no payload.</summary>
        public static byte[] CreateQueryV3Poll(byte address)
        {
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.QueryV3, null);
        }

        /// <summary>Network maps poll to a display: '>' addr 'M', no payload.</summary>
        public static byte[] CreateReadNetworkMapsPoll(byte address)
        {
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.READ_NETWORK_MAPS, null);
        }

        /// <summary>Reads one programmable parameter (0 = all): '>' addr 'F' [parameter id].</summary>
        public static byte[] CreateMultisenseProgrammableFunctionPoll(byte address, ProgrammableParameters id)
        {
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.GetProgrammableFunction, new byte[] { (byte)id });
        }
    }
}
