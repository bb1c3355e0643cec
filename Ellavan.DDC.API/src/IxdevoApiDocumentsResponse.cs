/*
 * Maps a JSON envelope from the Ixdevo API by member name: request metadata, a status block and a
 * documents payload under the data key.
 */
using System.Runtime.Serialization;

namespace Ellavan.DDC.API
{
    [DataContract]
    public class IxdevoApiDocumentsResponse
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
        public IxdevoDocuments Documents { get; set; }
    }
}
