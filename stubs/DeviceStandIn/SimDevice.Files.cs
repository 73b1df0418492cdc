// Device stand-in: the files a device holds (SenseNET file writes) and the upgrade it runs from one of them.
using System.Collections.Generic;
using SenseNET;

namespace DeviceStandIn
{
    public partial class SimDevice
    {
        /// <summary>Files written whole and processed, by id.</summary>
        public Dictionary<FileID, byte[]> Files { get; private set; }
        /// <summary>The file being written (null when none): its id, announced segments and length, and the next segment.</summary>
        public List<byte> Incoming { get; set; }
        public FileID IncomingFile { get; set; }
        public int IncomingSegments { get; set; }
        public int IncomingLength { get; set; }
        public int IncomingNext { get; set; }
        /// <summary>The file an upgrade runs from, and its progress in percent (-1: no upgrade running).</summary>
        public FileID UpgradeFile { get; set; }
        public int UpgradeProgress { get; set; }

        partial void InitFiles()
        {
            Files = new Dictionary<FileID, byte[]>();
            UpgradeProgress = -1;
        }
    }
}
