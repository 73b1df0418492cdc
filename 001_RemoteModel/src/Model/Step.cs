/*
 * Describes one step of a release for XML serialization: binary type, action, file name, weight,
 * retry count and a cancellable flag stored as text.
 */
using System;
using System.Xml.Serialization;

namespace RemoteModel.Model
{
    [Serializable]
    public class Step 
    {
        [XmlAttribute]
        public BinaryType Binary { get; set; }

        [XmlAttribute]
        public UpgradeAction Action { get; set; }

        [XmlAttribute(AttributeName = "Filename")]
        public string FileName { get; set; }

        [XmlAttribute]
        public int Weight { get; set; }

        [XmlAttribute(AttributeName = "Cancellable")]
        public string CancellableString { get; set; }

        /// <summary>
        /// True only for the exact string "yes"; "Yes", null or any other text gives false. The
        /// serializer skips it, so only the string round-trips.
        /// </summary>
        [XmlIgnore]
        public bool Cancellable => CancellableString == "yes";

        [XmlAttribute]
        public int Retries { get; set; }

        /// <summary>
        /// Retries is 0 when omitted.
        /// </summary>
        public Step(BinaryType binary, UpgradeAction action, string fileName, int weight, string cancellableString,
                    int retries = 0)
        {
            Binary = binary;
            Action = action;
            FileName = fileName;
            Weight = weight;
            CancellableString = cancellableString;
            Retries = retries;
        }

        public Step()
        {
        }
    }
}
