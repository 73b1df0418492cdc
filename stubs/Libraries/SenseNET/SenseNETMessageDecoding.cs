// Stand-in for the SenseNET library's reply decoders, written from the callers in 001_RemoteModel
// (wire layout: see SenseNETProtocol.cs). Each decoder is moved to its owner's partial-class file when implemented.
using System;
using System.Collections.Generic;

namespace SenseNET
{
    public static partial class SenseNETMessageDecoding
    {
        /// <summary>True for a short poll (5 bytes) or short response (11 bytes): start byte '@', no command byte.</summary>
        public static bool IsShortPollOrShortResponse(byte[] message)
        {
            return message != null && message.Length >= 1 && message[0] == (byte)StartChar.Short && (message.Length == 5 || message.Length == 11);
        }

        /// <summary>Short response payload: status flags, fault byte, bargraph (0..255).</summary>
        public static void DecodeShortResponse(byte[] message, out BasicStatusFlags status, out byte faults, out byte bargraph)
        {
            if (message == null || message.Length != 11 || message[0] != (byte)StartChar.Short)
                throw new SenseNETProtocolException("Not a short response.");
            byte[] payload = SenseNETFrame.Payload(message);
            status = (BasicStatusFlags)payload[0];
            faults = payload[1];
            bargraph = payload[2];
        }

        /// <summary>The stand-in's command modules send no special messages.</summary>
        public static bool IsCommandModuleSpecialMessage(byte[] message)
        {
            return false;
        }

        public static List<MultisenseChartSample> DecodeChartFileSegmentNResponse(byte[] segment, out FileID fileID, out uint segmentID, ref byte[] rest)
        {
            throw new NotImplementedException();
        }

        public static bool DecodeConfigurationSessionResponse(byte[] message)
        {
            throw new NotImplementedException();
        }

        public static MultisenseChartRecord DecodeDateTimeChartRecordFile(byte[] file)
        {
            throw new NotImplementedException();
        }

        public static MultisenseChartRecord DecodeDateTimeChartRecordFileSegment1Response(byte[] segment, out FileID fileID, out uint segmentID, out byte[] rest, out double estimatedSamples)
        {
            throw new NotImplementedException();
        }

        public static EventLog DecodeELogFileSegment1Response(byte[] segment, out FileID fileID, out uint segmentID, out byte[] rest, byte address)
        {
            throw new NotImplementedException();
        }

        public static List<EventMsg> DecodeELogFileSegmentNResponse(byte[] segment, out FileID fileID, out uint segmentID, ref byte[] rest, byte address)
        {
            throw new NotImplementedException();
        }

        public static void DecodeFileSegment0Response(byte[] message, out FileID fileID, out uint segmentID, out int numSegments, out int fileLength, out byte fileFormat, out double estimatedSamplesOrDuration)
        {
            throw new NotImplementedException();
        }

        public static byte[] DecodeFileSegmentNResponse(byte[] message, out FileID fileID, out uint segmentID)
        {
            throw new NotImplementedException();
        }

        public static DeviceTime DecodeGetDateTimeResponse(byte[] message)
        {
            throw new NotImplementedException();
        }

        public static DeviceStatusFlags DecodeGetNetworkStatusFlagsResponse(byte[] message)
        {
            throw new NotImplementedException();
        }

        public static DeviceStatusFlags DecodeGetStatusFlagsResponse(byte[] message)
        {
            throw new NotImplementedException();
        }

        public static List<MultisenseChartSample> DecodeGraphicalChartFileSegmentNResponse(byte[] segment, out FileID fileID, out uint segmentID, ref byte[] rest)
        {
            throw new NotImplementedException();
        }

        public static MultisenseChartRecord DecodeGraphicalChartRecordFile(byte[] file)
        {
            throw new NotImplementedException();
        }

        public static MultisenseChartRecord DecodeGraphicalChartRecordFileSegment1Response(byte[] segment, int fileLength, out FileID fileID, out uint segmentID, out byte[] rest, out double estimatedSamples)
        {
            throw new NotImplementedException();
        }

        public static DeviceHistogram DecodeHistogramResponse(byte[] message, bool isDeviceTypeU3)
        {
            throw new NotImplementedException();
        }

        public static EventLog DecodeMultisenseEventLogFile(byte[] file, byte address)
        {
            throw new NotImplementedException();
        }

        public static DeviceSettings DecodeMultisenseGetProgrammableFunctionsResponse(byte[] message, ProgrammableParameters id, DeviceType type)
        {
            throw new NotImplementedException();
        }

        public static bool DecodePrepareChartRecordEventLogResponse(byte[] message, ref OperationResultErrorCode error)
        {
            throw new NotImplementedException();
        }

        public static bool DecodePutOperationResultResponse(byte[] message, out ProgrammableParameters id, ref PutErrorCode error)
        {
            throw new NotImplementedException();
        }

        public static DeviceInfo DecodeQueryResponse(byte[] message)
        {
            throw new NotImplementedException();
        }

        public static DeviceInfoMultisense DecodeQueryV3Response(byte[] message)
        {
            throw new NotImplementedException();
        }

        public static DeviceBusSetupMultisenseDisplay DecodeReadNetworkMapsResponse(byte[] message, ref bool clusterReportedOnline)
        {
            throw new NotImplementedException();
        }

        public static DeviceStatus DecodeStatusResponse(byte[] message)
        {
            throw new NotImplementedException();
        }

        public static TelrovexChartRecord DecodeTelrovexChartRecordResponse(byte[] message, out int index)
        {
            throw new NotImplementedException();
        }

        public static EventLog DecodeTelrovexEventLogExtraData(byte[] data)
        {
            throw new NotImplementedException();
        }

        public static EventLog DecodeTelrovexEventLogResponse(byte[] message, out int entries)
        {
            throw new NotImplementedException();
        }

        public static DeviceSettings DecodeTelrovexGetFunctionResponse(byte[] message, bool isDetector)
        {
            throw new NotImplementedException();
        }

        public static void DecodeUpgradeFileResponse(byte[] message, out UpgradeStatusCode status, out int? progress, out UpgradeErrorCode? error)
        {
            throw new NotImplementedException();
        }

        public static bool DecodeWaitFileProcessedResponse(byte[] message, out FileErrorCode error)
        {
            throw new NotImplementedException();
        }

        public static bool DecodeWriteFileResponse(byte[] message, out FileErrorCode error)
        {
            throw new NotImplementedException();
        }
    }
}
