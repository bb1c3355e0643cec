/*
 * Data-contract envelope for a sources listing, where data deserializes as an array of
 * IxdevoSource alongside the shared metadata and status fields.
 */
using System.Runtime.Serialization;

namespace Ellavan.DDC.API
{
    [DataContract]
    public class IxdevoApiSourcesResponse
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
        public IxdevoSource[] Sources { get; set; }
    }
}
