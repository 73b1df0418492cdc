// Stand-in for the SenseNET library's file write and upgrade reply decoders, written from the callers in 001_RemoteModel.
//
// Payload layouts (the stand-in's own; numbers big-endian):
// - Write file poll '>' addr 'f': segment 0 [file id][0 0][segments 2][file length 4][reserved 1];
//   segments 1..N [file id][segment 2][data, at most 384 bytes].
//   Reply '<' addr 'f': [file id][segment 2][FileErrorCode].
// - Cancel poll '>' addr 'c' [file id]; reply '=' addr 'c', no payload.
// - Wait file processed poll '>' addr 'w' [file id]; reply '<' addr 'w': [file id][FileErrorCode].
// - Upgrade file poll '>' addr 'U' [file id][first 1/0]; reply '<' addr 'U': [file id][UpgradeStatusCode]
//   [progress 0..100][UpgradeErrorCode].

namespace SenseNET
{
    public static partial class SenseNETMessageDecoding
    {
        public static bool DecodeWriteFileResponse(byte[] message, out FileErrorCode error)
        {
            error = (FileErrorCode)ReplyPayload(message, Command.WRITE_FILE, 4)[3];
            return error == FileErrorCode.OK;
        }

        public static bool DecodeWaitFileProcessedResponse(byte[] message, out FileErrorCode error)
        {
            error = (FileErrorCode)ReplyPayload(message, Command.WAIT_FILE_PROCESSED, 2)[1];
            return error == FileErrorCode.OK;
        }

        /// <summary>Progress is given only while InProgress, and the error only when the device went back to Idle.</summary>
        public static void DecodeUpgradeFileResponse(byte[] message, out UpgradeStatusCode status, out int? progress, out UpgradeErrorCode? error)
        {
            byte[] p = ReplyPayload(message, Command.UPGRADE_FILE, 4);
            status = (UpgradeStatusCode)p[1];
            progress = status == UpgradeStatusCode.InProgress ? p[2] : (int?)null;
            error = status == UpgradeStatusCode.Idle ? (UpgradeErrorCode)p[3] : (UpgradeErrorCode?)null;
        }
    }
}
