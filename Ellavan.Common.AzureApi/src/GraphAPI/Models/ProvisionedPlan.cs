/*
 * Holds three optional strings for a plan's capability status, provisioning status and service,
 * mapped through a data contract. Each property only reads and writes its backing field, and the
 * lowercase property names are the serialized member names.
 */
namespace Ellavan.Common.AzureApi.GraphApi.Models
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ProvisionedPlan
    {
        private string _capabilityStatus;
        private string _provisioningStatus;
        private string _service;

        [DataMember(IsRequired = false)]
        public string capabilityStatus
        {
            get => _capabilityStatus;
            set => _capabilityStatus = value;
        }

        [DataMember(IsRequired = false)]
        public string provisioningStatus
        {
            get => _provisioningStatus;
            set => _provisioningStatus = value;
        }

        [DataMember(IsRequired = false)]
        public string service
        {
            get => _service;
            set => _service = value;
        }
    }
}
