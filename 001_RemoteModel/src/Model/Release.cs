/*
 * A named release with an ordered list of steps, shaped for XML serialization: Description is
 * written as an attribute and each step as a Step element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RemoteModel.Model
{
    [Serializable]
    public class Release
    {
        [XmlAttribute]
        public string Description { get; set; }

        [XmlElement("Step")]
        public List<Step> Steps { get; set; }

        public Release(string releaseDescription)
        {
            Description = releaseDescription;
            Steps = new List<Step>();
        }

        public Release(string releaseDescription, List<Step> steps)
        {
            Description = releaseDescription;
            Steps = steps;
        }

        /// <summary>
        /// Used by XmlSerializer; it leaves Description and Steps null, unlike the one-argument
        /// constructor, which starts an empty list.
        /// </summary>
        public Release()
        {
        }
    }
}
