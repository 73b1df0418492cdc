// Device stand-in: answers the file write, cancel, wait-file-processed and upgrade-file polls from each device's file
// state (SimDevice.Files.cs). Payload layouts: stubs/Libraries/SenseNET/SenseNETMessageDecoding.Files.cs.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SenseNET;

namespace DeviceStandIn
{
    public partial class Bus
    {
        /// <summary>Upgrade progress made per follow-up poll, in percent.</summary>
        public const int UpgradeStep = 50;

        partial void RegisterFiles()
        {
            Handlers[Command.WRITE_FILE] = WriteFile;
            Handlers[Command.WriteFileCancelTx] = (d, poll) =>
            {
                if (d == null)
                    return null;
                d.Incoming = null;
                return new[] { SenseNETFrame.Build((byte)StartChar.BasicResponse, d.Address, Command.WriteFileCancelTx, null) };
            };
            Handlers[Command.WAIT_FILE_PROCESSED] = WaitFileProcessed;
            Handlers[Command.UPGRADE_FILE] = UpgradeFile;
        }

        /// <summary>
        /// Segment 0 starts a new incoming file; segments 1..N must come in order, for that file, within its length.
        /// </summary>
        private IEnumerable<byte[]> WriteFile(SimDevice d, byte[] poll)
        {
            byte[] p = SenseNETFrame.Payload(poll);
            if (d == null || p.Length < 3)
                return null;
            var id = (FileID)p[0];
            int segment = (p[1] << 8) | p[2];
            bool ok;
            if (segment == 0)
            {
                ok = p.Length >= 9;
                if (ok)
                {
                    d.Incoming = new List<byte>();
                    d.IncomingFile = id;
                    d.IncomingSegments = (p[3] << 8) | p[4];
                    d.IncomingLength = (p[5] << 24) | (p[6] << 16) | (p[7] << 8) | p[8];
                    d.IncomingNext = 1;
                }
            }
            else
            {
                ok = d.Incoming != null && id == d.IncomingFile && segment == d.IncomingNext && segment <= d.IncomingSegments
                    && d.Incoming.Count + p.Length - 3 <= d.IncomingLength;
                if (ok)
                {
                    d.Incoming.AddRange(p.Skip(3));
                    d.IncomingNext++;
                }
            }
            return new[] { Reply(d, Command.WRITE_FILE, new[] { p[0], p[1], p[2], (byte)(ok ? FileErrorCode.OK : FileErrorCode.NotOK) }) };
        }

        /// <summary>Keeps the incoming file when it has arrived whole.</summary>
        private IEnumerable<byte[]> WaitFileProcessed(SimDevice d, byte[] poll)
        {
            byte[] p = SenseNETFrame.Payload(poll);
            if (d == null || p.Length < 1)
                return null;
            bool ok = d.Incoming != null && (FileID)p[0] == d.IncomingFile && d.IncomingNext == d.IncomingSegments + 1
                && d.Incoming.Count == d.IncomingLength;
            if (ok)
            {
                d.Files[d.IncomingFile] = d.Incoming.ToArray();
                d.Incoming = null;
            }
            return new[] { Reply(d, Command.WAIT_FILE_PROCESSED, new[] { p[0], (byte)(ok ? FileErrorCode.OK : FileErrorCode.NotOK) }) };
        }

        /// <summary>
        /// The first poll starts an upgrade from a file the device holds; each later poll moves it on, and at 100 % the
        /// device takes the version the file starts with as its firmware version. Without a file, or a first poll, the
        /// device stays Idle and reports Failed.
        /// </summary>
        private IEnumerable<byte[]> UpgradeFile(SimDevice d, byte[] poll)
        {
            byte[] p = SenseNETFrame.Payload(poll);
            if (d == null || p.Length < 2)
                return null;
            var id = (FileID)p[0];
            if (p[1] == 1)
            {
                d.UpgradeFile = id;
                d.UpgradeProgress = d.Files.ContainsKey(id) ? 0 : -1;
            }
            else if (d.UpgradeProgress >= 0 && id == d.UpgradeFile)
                d.UpgradeProgress += UpgradeStep;
            else
                d.UpgradeProgress = -1;
            UpgradeStatusCode status = d.UpgradeProgress < 0 ? UpgradeStatusCode.Idle
                : d.UpgradeProgress >= 100 ? UpgradeStatusCode.Done : UpgradeStatusCode.InProgress;
            if (status == UpgradeStatusCode.Done)
            {
                d.FwVersion = FileVersion(d.Files[id]);
                d.UpgradeProgress = -1;
            }
            return new[] { Reply(d, Command.UPGRADE_FILE, new[] { p[0], (byte)status, (byte)System.Math.Max(d.UpgradeProgress, 0),
                (byte)(status == UpgradeStatusCode.Idle ? UpgradeErrorCode.Failed : UpgradeErrorCode.None) }) };
        }

        /// <summary>The printable ASCII text a binary starts with (at most 8 characters): its version.</summary>
        private static string FileVersion(byte[] file)
        {
            int length = 0;
            while (length < file.Length && length < 8 && file[length] > 0x20 && file[length] < 0x7F)
                length++;
            return Encoding.ASCII.GetString(file, 0, length);
        }
    }
}
