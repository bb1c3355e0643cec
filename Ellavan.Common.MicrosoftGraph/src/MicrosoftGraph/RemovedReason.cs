/*
 * Data contract carrying the reason text read from a JSON member named reason.
 */
using System.Runtime.Serialization;

namespace Ellavan.Common.MicrosoftGraph
{
    [DataContract]
    public class RemovedReason
    {
        [DataMember(Name = "reason")]
        public string Reason { get; set; }
    }
}
