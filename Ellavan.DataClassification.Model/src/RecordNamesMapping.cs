/*
 * Collection of record name mappings for XML.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ellavan.DataClassification
{
    public class RecordNamesMapping
    {
        public RecordNamesMapping()
        {
            NamesMapping = new List<RecordNameMapping>();
        }

        /// <summary>
        /// Each mapping is written as a repeated RecordNameMapping element, with no wrapping list
        /// element.
        /// </summary>
        [XmlElement(ElementName = "RecordNameMapping")]
        public List<RecordNameMapping> NamesMapping { get; set; }
    }
}
