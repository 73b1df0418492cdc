// Stand-in for the SenseNET library's poll encoders, written from the callers in 001_RemoteModel
// (wire layout: see SenseNETProtocol.cs). Each encoder is moved to its owner's partial-class file when implemented.
using System;
using System.Collections.Generic;

namespace SenseNET
{
    public static partial class SenseNETMessageEncoding
    {
        /// <summary>Short poll: '@', 0x80+address, checksum, CR (no command byte, no payload).</summary>
        public static byte[] CreateShortPoll(byte address)
        {
            return SenseNETFrame.Build((byte)StartChar.Short, address, null, null);
        }

        public static byte[] CreateCommandModuleResetPoll()
        {
            throw new NotImplementedException();
        }

        public static byte[] CreateConfigurationSessionPoll(byte address, ConfigurationSessionOperation operation)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreateExecuteOperationPoll(byte address, ExecuteOperationID operation)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreateFileSegmentPoll(byte address, FileID fileID, uint segmentID)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreateGetMultisenseDateTimePoll(byte address)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreateGetNetworkStatusFlagsPoll(byte address)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreateGetStatusFlagsPoll(byte address)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreateHistogramPoll(byte address, bool isMultisenseDetector)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreateMultisenseProgrammableFunctionPoll(byte address, ProgrammableParameters id)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreateMultisensePutFunctionPoll(byte address, byte id, DeviceSettings settings, DeviceType type)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreatePrepareChartRecordPoll(byte address, ChartMode mode, DateTime? endDate, DateTime? startDate, int numberSamples)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreatePrepareEventLogPoll(byte address, DateTime? endDate, DateTime? startDate)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreatePrepareEventLogPoll(byte address, int numberEvents)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreateProgrammedIsolatePoll(byte address, bool programmedIsolate)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreateQueryV2Poll(byte address)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreateQueryV3Poll(byte address)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreateReadNetworkMapsPoll(byte address)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreateResetPoll(byte address)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreateSetDateTimePoll(DeviceTime time)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreateStatusPoll(byte address)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreateTelrovexChartRecordPoll(byte address)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreateTelrovexEventLogPoll(byte address, int? index)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreateTelrovexGetFunctionPoll(byte address, FuncID first, FuncID last)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreateTelrovexPutFunctionPoll(byte address, DeviceSettings settings, List<FuncID> funcIds)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreateUpgradeFilePoll(byte address, FileID fileID, bool isFirstPoll)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreateWaitFileProcessedPoll(byte address, FileID fileID)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreateWriteFileCancelTxPoll(byte address, FileID fileID)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreateWriteFileSegment0Poll(byte address, FileID fileID, int numberOfSegments, int fileLength, int unknownAlways0)
        {
            throw new NotImplementedException();
        }

        public static byte[] CreateWriteFileSegmentNPoll(byte address, FileID fileID, ushort segmentID, byte[] data)
        {
            throw new NotImplementedException();
        }
    }
}
