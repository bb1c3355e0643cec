/*
 * Data-contract record of one provisioning error: free-text detail, service and timestamp strings,
 * plus a resolved flag. Every member is optional and is serialized under its lowercase property
 * name.
 */
namespace Ellavan.Common.AzureApi.GraphApi.Models
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ProvisioningError
    {
        private string _errorDetail;
        private bool? _resolved;
        private string _service;
        private string _timestamp;

        [DataMember(IsRequired = false)]
        public string errorDetail
        {
            get => _errorDetail;
            set => _errorDetail = value;
        }

        /// <summary>
        /// Nullable, so an absent value stays null instead of reading as false.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool? resolved
        {
            get => _resolved;
            set => _resolved = value;
        }

        [DataMember(IsRequired = false)]
        public string service
        {
            get => _service;
            set => _service = value;
        }

        [DataMember(IsRequired = false)]
        public string timestamp
        {
            get => _timestamp;
            set => _timestamp = value;
        }
    }
}
