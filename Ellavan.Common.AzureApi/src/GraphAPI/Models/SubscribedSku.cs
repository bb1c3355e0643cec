/*
 * Data-contract model of a subscribed SKU that extends GraphObject. It carries a capability
 * status, a consumed-unit count, a prepaid-units detail object and a list of ServicePlanInfo
 * entries. RelativePath returns the fixed segment "subscribedSkus". Only servicePlans is marked
 * required, and the other members may be absent.
 */
namespace Ellavan.Common.AzureApi.GraphApi.Models
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class SubscribedSku : GraphObject
    {
        private string _capabilityStatus;
        /// <summary>
        /// A plain int, so an absent value reads as 0, which looks the same as zero units consumed.
        /// </summary>
        private int _consumedUnits;
        private LicenseUnitsDetail _prepaidUnits;
        private List<ServicePlanInfo> _servicePlans;
        private string _skuId;
        private string _skuPartNumber;
        private string _appliesTo;

        public override string RelativePath
        {
            get => "subscribedSkus";
        }

        [DataMember(IsRequired = false)]
        public string capabilityStatus
        {
            get => _capabilityStatus;
            set => _capabilityStatus = value;
        }

        [DataMember(IsRequired = false)]
        public int consumedUnits
        {
            get => _consumedUnits;
            set => _consumedUnits = value;
        }

        [DataMember(IsRequired = false)]
        public LicenseUnitsDetail prepaidUnits
        {
            get => _prepaidUnits;
            set => _prepaidUnits = value;
        }

        /// <summary>
        /// IsRequired = true makes a data-contract deserializer reject input that lacks
        /// servicePlans. No constructor creates this list, so a new instance holds null here until
        /// it is set.
        /// </summary>
        [DataMember(IsRequired = true)]
        public List<ServicePlanInfo> servicePlans
        {
            get => _servicePlans;
            set => _servicePlans = value;
        }

        [DataMember(IsRequired = false)]
        public string skuId
        {
            get => _skuId;
            set => _skuId = value;
        }

        [DataMember(IsRequired = false)]
        public string skuPartNumber
        {
            get => _skuPartNumber;
            set => _skuPartNumber = value;
        }

        [DataMember(IsRequired = false)]
        public string appliesTo
        {
            get => _appliesTo;
            set => _appliesTo = value;
        }
    }
}
