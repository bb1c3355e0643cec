/*
 * Data-contract envelope for a source statistics reply; the JSON key named in each DataMember must
 * match the API exactly, and the statistics sit under data.
 */
using System.Runtime.Serialization;

namespace Ellavan.DDC.API
{
    [DataContract]
    public class IxdevoApiSourceStatResponse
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
        public IxdevoSourceStats IxdevoSourceStats { get; set; }
    }
}
