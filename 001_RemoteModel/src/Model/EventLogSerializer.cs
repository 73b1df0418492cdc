/*
 * Loads and saves event logs, trying XML first. On any exception it falls back to a legacy binary
 * file, which the SenseNET protocol library decodes into a Telrovex event log.
 */
using System.IO;
using System.Xml.Serialization;
using SenseNET;
using RemoteModel.Core;

namespace RemoteModel.Model
{
    public class EventLogSerializer : Serializer<SerializableEventLog>
    {
        public override void Serialize(string filePath, SerializableEventLog objectToSerialize)
        {
            base.Serialize(filePath, objectToSerialize);
        }

        public override SerializableEventLog Deserialize(string filePath)
        {
            bool error = false;
            TextReader TextReader = null;
            SerializableEventLog logDataSerializable = null;
            try
            {
                using (TextReader = new StreamReader(filePath))
                {
                    var deserializer = new XmlSerializer(typeof(SerializableEventLog));
                    logDataSerializable = (SerializableEventLog)deserializer.Deserialize(TextReader);
                }
            }
            catch
            {
                error = true;
            }
            if (error)
            {
                logDataSerializable = DeserializePreviousEventLog(filePath);
            }
            return logDataSerializable;
        }

        /// <summary>
        /// Builds the wrapper around a detector at address 0, then overwrites DeviceAddress with
        /// the first event's address, clears DeviceDescription and sets a fixed version text. A log
        /// with no events throws on that indexer, and nothing here catches it, so the exception
        /// leaves Deserialize.
        /// </summary>
        private static SerializableEventLog DeserializePreviousEventLog(string filePath)
        {
            var eventLog = SenseNETProtocolToModelConverter.ConvertTelrovexEventLog(SenseNETMessageDecoding.DecodeTelrovexEventLogExtraData(File.ReadAllBytes(filePath)));
            var detector = new TelrovexDetector(0);
            return new SerializableEventLog(eventLog, detector)
            {
                AssemblyVersion = "Remote 3.X or older",
                DeviceAddress = eventLog.EventsCollection[0].Address,
                DeviceDescription = ""
            };
        }
    }
}
