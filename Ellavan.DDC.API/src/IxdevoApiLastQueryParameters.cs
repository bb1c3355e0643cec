/*
 * XML-serializable pair of a paging reference and the last index rebuild, matching the same two
 * fields in DataObjectsResponse.
 */
using System.Xml.Serialization;

namespace Ellavan.DDC.API
{
    public class IxdevoApiLastQueryParameters
    {
        [XmlElement(ElementName = "PagingReference")]
        public long PagingReference { get; set; }

        [XmlElement(ElementName = "LastDatabaseIndexRebuild")]
        public string LastDatabaseIndexRebuild { get; set; }
    }
}
