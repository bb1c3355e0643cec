/*
 * Data contract holding a provisioned plan's capability status, provisioning status and service as
 * plain strings, each bound to the given JSON member name.
 */
using System.Runtime.Serialization;

namespace Ellavan.Common.MicrosoftGraph
{
    [DataContract]
    public class MsGraphProvisionedPlan
    {
        [DataMember(Name = "capabilityStatus")]
        public string CapabilityStatus { get; set; }

        [DataMember(Name = "provisioningStatus")]
        public string ProvisioningStatus { get; set; }

        [DataMember(Name = "service")]
        public string Service { get; set; }
    }
}
