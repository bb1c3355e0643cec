/*
 * Data-contract envelope whose data key holds the children list; unlike the other envelopes here,
 * it maps no status block.
 */
using System.Runtime.Serialization;

namespace Ellavan.DDC.API
{
    [DataContract]
    public class IxdevoApiSourcesChildrenResponse
    {
        [DataMember(Name = "qsVersion")]
        public string QsVersion { get; set; }

        [DataMember(Name = "requestTime")]
        public string RequestTime { get; set; }

        [DataMember(Name = "duration")]
        public int Duration { get; set; }

        [DataMember(Name = "data")]
        public IxdevoApiSourcesChildrenList SourcesChildrenList { get; set; }
    }
}
