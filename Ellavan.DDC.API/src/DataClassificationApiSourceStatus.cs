/*
 * XML-serializable status: a DDCApiStatus root holds a list of per-source statuses. Each entry
 * pairs a source descriptor with the last query parameters, the paging reference and index-rebuild
 * marker used when reading documents. The constructors create every member, so a new status has no
 * null parts.
 */
using System.Xml.Serialization;

namespace Ellavan.DDC.API
{
    [XmlRoot("DDCApiStatus", Namespace = null, IsNullable = false)]
    public class DataClassificationApiStatus
    {
        public DataClassificationApiStatus()
        {
            ApiSources = new System.Collections.Generic.List<DataClassificationApiSourceStatus>();
        }

        [XmlArray("ApiSources")]
        [XmlArrayItem("ApiSourceStatus")]
        public System.Collections.Generic.List<DataClassificationApiSourceStatus> ApiSources { get; set; }
    } // DataClassificationApiStatus

    public class DataClassificationApiSourceStatus
    {
        public DataClassificationApiSourceStatus()
        {
            ApiSourceDescriptor = new ApiSourceDescriptor();
            ApiLastQueryParameters = new IxdevoApiLastQueryParameters();
        }

        [XmlElement(ElementName = "ApiSourceDescriptor")]
        public ApiSourceDescriptor ApiSourceDescriptor { get; set; }

        [XmlElement(ElementName = "IxdevoApiLastQueryParameters")]
        public IxdevoApiLastQueryParameters ApiLastQueryParameters { get; set; }
    }
} // Ellavan.DDC.API
