/*
 * Holds one assigned plan entry as a plain data contract; unlike the other models here it does not
 * derive from GraphObject, so it has no RelativePath or ObjectType.
 */
namespace Ellavan.Common.AzureApi.GraphApi.Models
{
    using System.Runtime.Serialization;

    [DataContract]
    public class AssignedPlan
    {
        #region Private Fields

        /// <summary>
        /// Timestamps stay as strings, so no date parsing happens when the contract is read or
        /// written.
        /// </summary>
        private string _assignedTimestamp;
        private string _capabilityStatus;
        private string _service;
        private string _servicePlanId;

        #endregion

        #region Public Properties

        [DataMember(IsRequired = false)]
        public string assignedTimestamp { get => _assignedTimestamp; set => _assignedTimestamp = value; }

        [DataMember(IsRequired = false)]
        public string capabilityStatus { get => _capabilityStatus; set => _capabilityStatus = value; }

        [DataMember(IsRequired = false)]
        public string service { get => _service; set => _service = value; }

        [DataMember(IsRequired = false)]
        public string servicePlanId { get => _servicePlanId; set => _servicePlanId = value; }
        
        #endregion
    }
}
