using Microsoft.VisualStudio.Language.Intellisense;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace RemoteModel.Model
{
    /// <summary>
    /// Chart Line that defines a list of line points and its type
    /// </summary>
    [System.Serializable]

    public class ChartLine : ICollection<ChartSample>, INotifyCollectionChanged, IXmlSerializable
    {
        /// <summary>
        /// Gets or sets the type of the line
        /// </summary>
        public ChartLineType LineType { get; set; }

        /// <summary>
        /// Gets or sets the list of ChartSample
        /// </summary>
        public BulkObservableCollection<ChartSample> Values { get; set; }

        /// <summary>
        /// The values count
        /// </summary>
        public int Count { get { return this.Values.Count; } }

        public bool IsReadOnly { get { return false; } }

        public ChartSample this[int index]{ get{ return Values[index]; } }

        /// <summary>
        /// Event notifier of notified collection changed
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #region Public methods
            /// <summary>
            /// Initializes an instance of ChartLine
            /// </summary>
            /// <param name="lineType">the line type</param>
            /// <param name="yValues">list of Y values</param>
            /// <param name="xValues">list of X values</param>
        public ChartLine(ChartLineType lineType, List<double> yValues, List<DateTime> xValues)
        {
            this.LineType = lineType;
            this.Values = new BulkObservableCollection<ChartSample>();
            // Mismatched lengths throw before any sample is added. Each pair goes through
            // ChartSample, so Y values above 200 are wrapped.
            if (xValues.Count != yValues.Count)
                throw new InvalidOperationException("xValues and yValues does not have the same length. A ChartLine can not be created.");
            int i = 0;
            foreach (DateTime t in xValues)
            {
                this.Values.Add(new ChartSample(t, yValues[i++]));
            }

            // The handler is attached after the initial fill, so the constructor's own adds raise
            // no CollectionChanged.
            this.Values.CollectionChanged += Values_CollectionChanged;            
        }

        /// <summary>
        /// Initialize a ChartLine
        /// </summary>
        public ChartLine()
        {
            this.Values = new BulkObservableCollection<ChartSample>();
            // Forwarding is tied to this collection only; assigning a new Values later stops
            // CollectionChanged from firing.
            this.Values.CollectionChanged += Values_CollectionChanged;
        }

        /// <summary>
        /// Add a new sample to the ChartLine
        /// </summary>
        /// <param name="item">the ChartSample sample</param>
        public  void Add(ChartSample item)
        {
            this.Values.Add(item);
        }

        /// <summary>
        /// Add a collection of new samples to the ChartLine
        /// </summary>
        /// <param name="items">the collection of ChartSample</param>
        public void Add(ChartLine items)
        {
            // The same ChartSample objects are added, so both lines share them and no value is
            // wrapped again.
            this.Values.AddRange(items);
        }

        /// <summary>
        /// Clear all ChartSamples;
        /// </summary>
        public void Clear()
        {
            this.Values.Clear();
        }

        /// <summary>
        /// ChartSample does not override Equals, so Contains and Remove match by reference.
        /// </summary>
        public bool Contains(ChartSample item)
        {
            return this.Values.Contains(item);

        }

        public void CopyTo(ChartSample[] array, int arrayIndex)
        {
            this.Values.CopyTo(array, arrayIndex);
        }

        public bool Remove(ChartSample item)
        {
            return this.Values.Remove(item);
        }

        public IEnumerator<ChartSample> GetEnumerator()
        {
            return this.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }


        /// <summary>
        /// Inner event which sets the OnCollection Changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Values_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Re-raised with this ChartLine as sender instead of the inner collection.
            this.OnCollectionChanged(e);
        }
        
        /// <summary>
        /// Specify collection changed by invoking delegate.
        /// </summary>
        /// <param name="e"></param>
        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }
        }

        #endregion

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            if (reader.MoveToContent() == XmlNodeType.Element)
            {
                // The LineType attribute is required and matched case-insensitively.
                LineType = (ChartLineType)Enum.Parse(typeof(ChartLineType), reader["LineType"], true);
                if (reader.ReadToDescendant("ChartSample"))
                {
                    // The loop ends at the first node that is not a ChartSample element, such as
                    // the parent's end tag.
                    while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "ChartSample")
                    {
                        ChartSample sample = new ChartSample();
                        // ChartSample.ReadXml consumes the whole element, which moves the reader
                        // on for the next check.
                        sample.ReadXml(reader);
                        // Read samples are appended to any existing values; nothing is cleared
                        // first.
                        Values.Add(sample);

                    }

                }
                // Consumes the line's end tag so the caller's reader sits on the next node.
                reader.Read(); // read to the next element
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // The attribute must be written before any child element.
            writer.WriteAttributeString("LineType", LineType.ToString());
            foreach (ChartSample sample in Values)
            {
                writer.WriteStartElement("ChartSample");
                sample.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        #endregion

    }
}
