/*
 * Holds a source's numeric id and name as XML elements named SourceId and SourceName.
 */
using System.Xml.Serialization;

namespace Ellavan.DDC.API
{
    public class ApiSourceDescriptor
    {
        [XmlElement(ElementName = "SourceId")]
        public int SourceId { get; set; }

        [XmlElement(ElementName = "SourceName")]
        public string SourceName { get; set; }
    }
}
