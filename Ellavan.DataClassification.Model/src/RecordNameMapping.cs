/*
 * Pairs a Data Classification record name with its Ellavan Auditor counterpart; the XML element
 * names match the property names.
 */
using System.Xml.Serialization;

namespace Ellavan.DataClassification
{
    public class RecordNameMapping
    {
        [XmlElement(ElementName = "DataClassificationName")]
        public string DataClassificationName { get; set; }

        [XmlElement(ElementName = "EllavanAuditorName")]
        public string EllavanAuditorName { get; set; }
    }
}
