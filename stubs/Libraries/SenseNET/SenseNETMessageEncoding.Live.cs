// Stand-in for the SenseNET library's live-reading poll encoders (histogram, status, status flags, network status
// flags), written from the callers in 001_RemoteModel. Reply layouts: see SenseNETMessageDecoding.Live.cs.

namespace SenseNET
{
    public static partial class SenseNETMessageEncoding
    {
        /// <summary>Histogram poll: '>' addr 'H'; a Multisense detector's poll carries one byte naming the histogram
        /// (0 = the running one), a Telrovex detector's none.</summary>
        public static byte[] CreateHistogramPoll(byte address, bool isMultisenseDetector)
        {
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.ReqHistogram, isMultisenseDetector ? new byte[] { 0 } : null);
        }

        /// <summary>Status poll to a Multisense detector: '>' addr 'S', no payload.</summary>
        public static byte[] CreateStatusPoll(byte address)
        {
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.GetStatus, null);
        }

        /// <summary>Status flags poll: '>' addr 'G', no payload.</summary>
        public static byte[] CreateGetStatusFlagsPoll(byte address)
        {
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.GetStatusFlags, null);
        }

        /// <summary>Network status flags poll to a display: '>' addr 'N', no payload.</summary>
        public static byte[] CreateGetNetworkStatusFlagsPoll(byte address)
        {
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.GetNetworkStatusFlags, null);
        }
    }
}
