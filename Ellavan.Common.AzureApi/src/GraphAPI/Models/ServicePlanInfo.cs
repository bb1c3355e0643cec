/*
 * Data-contract record that pairs a service plan's id and name with its provisioning status and
 * appliesTo scope, all as plain strings with no parsing or validation. Every member is optional,
 * so a missing value deserializes as null.
 */
namespace Ellavan.Common.AzureApi.GraphApi.Models
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ServicePlanInfo
    {
        private string _servicePlanId;
        private string _servicePlanName;
        private string _provisioningStatus;
        private string _appliesTo;

        /// <summary>
        /// Kept as a string, so no format is checked on read or write.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string servicePlanId
        {
            get => _servicePlanId;
            set => _servicePlanId = value;
        }

        [DataMember(IsRequired = false)]
        public string servicePlanName
        {
            get => _servicePlanName;
            set => _servicePlanName = value;
        }

        [DataMember(IsRequired = false)]
        public string provisioningStatus
        {
            get => _provisioningStatus;
            set => _provisioningStatus = value;
        }

        [DataMember(IsRequired = false)]
        public string appliesTo
        {
            get => _appliesTo;
            set => _appliesTo = value;
        }
    }
}
