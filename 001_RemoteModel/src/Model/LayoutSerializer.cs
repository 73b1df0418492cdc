/*
 * Saves a device layout as XML and reads it back. There is no legacy fallback, so any read
 * failure, including a missing file, returns null.
 */
using System.IO;
using System.Xml.Serialization;

namespace RemoteModel.Model
{
    public class LayoutSerializer : Serializer<SerializableLayout>
    {

        public override void Serialize(string filePath, SerializableLayout objectToSerialize)
        {
            base.Serialize(filePath, objectToSerialize);
        }

        public override SerializableLayout Deserialize(string filePath)
        {
            // The using block disposes the reader even when deserialization throws.
            TextReader textReader = null;
            SerializableLayout layoutSerializable;
            try
            {
                using (textReader = new StreamReader(filePath))
                {
                    var deserializer = new XmlSerializer(typeof(SerializableLayout));
                    layoutSerializable = (SerializableLayout)deserializer.Deserialize(textReader);
                }
            }
            catch
            {
                return null;
            }
            return layoutSerializable;
        }
    }
}
