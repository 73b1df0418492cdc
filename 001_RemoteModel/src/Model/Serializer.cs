using System;
using System.IO;
using System.Xml.Serialization;

namespace RemoteModel.Model
{
    /// <summary>
    /// Serializer class to serialize and deserialize .xml files containing different classes of OTF.
    /// </summary>
    /// <typeparam name="T">Any OTF class with a getter and setter.</typeparam>
    public abstract class Serializer<T>
    {
        /// <summary>
        /// Writes the object values in an XML file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="objectToSerialize">The object to serialize.</param>
        public virtual void Serialize(string filePath, T objectToSerialize)
        {
            TextWriter textWriter = null;

            // An existing file is overwritten. If serialization fails midway, the exception
            // propagates and the partly written file stays on disk.
            try
            {

                //then serialize
                textWriter = new StreamWriter(filePath);
                // T needs a public parameterless constructor and public read-write properties for
                // its values to survive a round trip.
                var serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(textWriter, objectToSerialize);
                textWriter.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Closing again after a successful write has no effect. This close covers the
                // exception path.
                if (textWriter != null)
                    textWriter.Close();
            }
        }

        /// <summary>
        /// Reads the XML file and return a new object created with the values set in the XML.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        public abstract T Deserialize(string filePath);
    }
}
