/*
 * Holds one SIT session's identity and time, each serialized as an XML element of the same name.
 */
using System;
using System.Xml.Serialization;

namespace Ellavan.DataClassification
{
    public class SitSessionStatus
    {
        [XmlElement(ElementName = "Identity")]
        public Guid Identity { get; set; }
        [XmlElement(ElementName = "Time")]
        public DateTime Time { get; set; }
    }
}
