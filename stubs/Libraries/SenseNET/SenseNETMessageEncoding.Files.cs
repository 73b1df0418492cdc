// Stand-in for the SenseNET library's file write and upgrade poll encoders, written from the callers in 001_RemoteModel
// (WriteFileOperation, UpgradeFileOperation). Payload layouts: see SenseNETMessageDecoding.Files.cs.

namespace SenseNET
{
    public static partial class SenseNETMessageEncoding
    {
        /// <summary>Header of a file write: '>' addr 'f' [file id][segment 0: 2][segments 2][file length 4][reserved 1].</summary>
        public static byte[] CreateWriteFileSegment0Poll(byte address, FileID fileID, int numberOfSegments, int fileLength, int unknownAlways0)
        {
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.WRITE_FILE, new byte[] { (byte)fileID, 0, 0,
                (byte)(numberOfSegments >> 8), (byte)numberOfSegments,
                (byte)(fileLength >> 24), (byte)(fileLength >> 16), (byte)(fileLength >> 8), (byte)fileLength, (byte)unknownAlways0 });
        }

        /// <summary>One data segment (1..N): '>' addr 'f' [file id][segment 2][data].</summary>
        public static byte[] CreateWriteFileSegmentNPoll(byte address, FileID fileID, ushort segmentID, byte[] data)
        {
            byte[] payload = new byte[3 + data.Length];
            payload[0] = (byte)fileID;
            payload[1] = (byte)(segmentID >> 8);
            payload[2] = (byte)segmentID;
            data.CopyTo(payload, 3);
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.WRITE_FILE, payload);
        }

        /// <summary>Drops the file being written: '>' addr 'c' [file id].</summary>
        public static byte[] CreateWriteFileCancelTxPoll(byte address, FileID fileID)
        {
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.WriteFileCancelTx, new byte[] { (byte)fileID });
        }

        /// <summary>Asks the device to process the written file: '>' addr 'w' [file id].</summary>
        public static byte[] CreateWaitFileProcessedPoll(byte address, FileID fileID)
        {
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.WAIT_FILE_PROCESSED, new byte[] { (byte)fileID });
        }

        /// <summary>Starts (first poll) or follows an upgrade from a written file: '>' addr 'U' [file id][first: 1 or 0].</summary>
        public static byte[] CreateUpgradeFilePoll(byte address, FileID fileID, bool isFirstPoll)
        {
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.UPGRADE_FILE, new byte[] { (byte)fileID, (byte)(isFirstPoll ? 1 : 0) });
        }
    }
}
