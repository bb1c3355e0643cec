/*
 * Describes a subscribed SKU as a Graph object deserialized by data contract. It nests a
 * LicenseUnitsDetail for the prepaid units and a collection of ServicePlanInfo entries, and it
 * supplies "subscribedSkus" as the base type's RelativePath.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.GroupMembership.Graph.Model;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.SpoSubscriptions.Graph.Model
{
    [DataContract]
    public class SubscribedSku : SuperGraphObject
    {
        /// <summary>
        /// A fixed string that is the same for every instance, returned through the override that
        /// SuperGraphObject declares.
        /// </summary>
        public override string RelativePath => "subscribedSkus";

        [DataMember(Name = "capabilityStatus")]
        public string CapabilityStatus { get; protected set; }

        [DataMember(Name = "consumedUnits")]
        public int ConsumedUnits { get; protected set; }

        [DataMember(Name = "prepaidUnits")]
        public LicenseUnitsDetail PrepaidUnits { get; protected set; }

        /// <summary>
        /// Data contract deserialization does not run constructors. This collection therefore stays
        /// null when the JSON has no servicePlans member, so check it before enumerating.
        /// </summary>
        [DataMember(Name = "servicePlans")]
        public ICollection<ServicePlanInfo> ServicePlans { get; protected set; }

        [DataMember(Name = "skuId")]
        public Guid SkuId { get; protected set; }

        [DataMember(Name = "skuPartNumber")]
        public string SkuPartNumber { get; protected set; }

        [DataMember(Name = "appliesTo")]
        public string AppliesTo { get; protected set; }
    }
}
