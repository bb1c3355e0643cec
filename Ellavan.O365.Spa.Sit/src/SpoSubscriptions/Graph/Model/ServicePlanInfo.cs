/*
 * Describes one service plan as a data contract, mapping the JSON fields servicePlanId,
 * servicePlanName, provisioningStatus and appliesTo. ServicePlanId is a Guid, and the other three
 * stay as raw strings. The setters are protected, so values come from deserialization or a
 * subclass.
 */
using System;
using System.Runtime.Serialization;
using Ellavan.O365.Spa.Sit.GroupMembership.Graph.Model;

namespace Ellavan.O365.Spa.Sit.SpoSubscriptions.Graph.Model
{
    [DataContract]
    public class ServicePlanInfo
    {
        #region Public Properties

        [DataMember(Name = "servicePlanId")]
        public Guid ServicePlanId { get; protected set; }

        [DataMember(Name = "servicePlanName")]
        public string ServicePlanName { get; protected set; }

        [DataMember(Name = "provisioningStatus")]
        public string ProvisioningStatus { get; protected set; }

        [DataMember(Name = "appliesTo")]
        public string AppliesTo { get; protected set; }

        #endregion Public Properties
    }
}
