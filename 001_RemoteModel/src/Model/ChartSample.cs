using System;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

namespace RemoteModel.Model
{
    /// <summary>
    /// A single chart point made of a time and a value
    /// </summary>
    [System.Serializable]
    public class ChartSample : IXmlSerializable
    {
        /// <summary>
        /// Sample time
        /// </summary>
        public DateTime X { get; set; }

        /// <summary>
        /// Sample value
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Initializes a new instance of ChartSample
        /// </summary>
        /// <param name="x">sample time</param>
        /// <param name="y">sample value, values above 200 are taken as negative</param>
        public ChartSample(DateTime x, double y)
        {
            this.X = x;
            // Values above 200 wrap by subtracting 255: 250 becomes -5, 201 becomes -54, and 200
            // stays 200. The parameterless constructor and ReadXml skip this, so loaded values are
            // not wrapped twice.
            if (y > 200)
                y -= 255;
            this.Y = y;
        }

        /// <summary>
        /// Initializes an empty ChartSample
        /// </summary>
        public ChartSample()
        {
        }

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            reader.MoveToContent();
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (!isEmpty)
                X = DateTime.Parse(reader.ReadElementString("X"));
            if (!reader.IsEmptyElement)
                Y = double.Parse(reader.ReadElementString("Y"), CultureInfo.InvariantCulture);
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // Element names and order must match ReadXml, which reads X then Y.
            writer.WriteStartElement("X");
            writer.WriteValue(X);
            writer.WriteEndElement();
            writer.WriteStartElement("Y");
            writer.WriteValue(Y);
            writer.WriteEndElement();
        }

        #endregion
    }
}
