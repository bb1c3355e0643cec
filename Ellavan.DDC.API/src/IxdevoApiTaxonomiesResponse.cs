using System.Runtime.Serialization;

namespace Ellavan.DDC.API
{
    /// <summary>
    /// JSON envelope for the taxonomy list; the payload is under "data" (written from its callers:
    /// ApiAccessor, DataClassificationApiDataReader, the transport's CommandHandler).
    /// </summary>
    [DataContract]
    public class IxdevoApiTaxonomiesResponse
    {
        [DataMember(Name = "qsVersion")]
        public string QsVersion { get; set; }

        [DataMember(Name = "requestTime")]
        public string RequestTime { get; set; }

        [DataMember(Name = "duration")]
        public int Duration { get; set; }

        [DataMember(Name = "status")]
        public IxdevoApiStatus Status { get; set; }

        [DataMember(Name = "data")]
        public IxdevoTaxonomy[] Taxonomies { get; set; }
    }
}
