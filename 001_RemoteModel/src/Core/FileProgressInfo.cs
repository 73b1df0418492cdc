/*
 * Mutable holder for a segment counter, a segment total, a FileID and a sample total. Both
 * constructors set the first three values, and only the second also sets the sample total.
 */
using SenseNET;

namespace RemoteModel.Core
{
    public class FileProgressInfo
    {
        #region Properties

        public uint CurrentSegment { get; set; }
        public int TotalSegments { get; set; }
        public FileID CurrentFileID { get; set; }
        public double TotalNumberOfSamples { get; set; }

        #endregion //Properties

        #region Constructors

        /// <summary>
        /// TotalNumberOfSamples stays at 0.0 with this constructor.
        /// </summary>
        public FileProgressInfo(uint currentSegment, int totalSegments, FileID currentFileID)
        {
            this.CurrentSegment = currentSegment;
            this.TotalSegments = totalSegments;
            this.CurrentFileID = currentFileID;
        }

        /// <summary>
        /// Same as the constructor above, but it also sets the sample total.
        /// </summary>
        public FileProgressInfo(uint currentSegment, int totalSegments, FileID currentFileID, double totalNumberOfSamples)
        {
            this.CurrentSegment = currentSegment;
            this.TotalSegments = totalSegments;
            this.CurrentFileID = currentFileID;
            this.TotalNumberOfSamples = totalNumberOfSamples;
        }

        #endregion //Constructors

    }
}
