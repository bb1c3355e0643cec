/*
 * Holds one assigned-plan entry as four string members whose serialized names come from DataMember
 * attributes. It also gives the entry value equality: two instances are equal when all four
 * strings match ordinally. The hash code mixes the same four values, so it stays consistent with
 * Equals.
 */
using System.Runtime.Serialization;
using Ellavan.Common.AzureApi.Common;

namespace Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel
{
    [DataContract]
    public class MsGraphAssignedPlan
    {
        private string assignedDateTime;

        private string capabilityStatus;

        private string service;

        private string servicePlanId;

        [DataMember(Name = "assignedDateTime")]
        public string AssignedDateTime
        {
            get
            {
                return assignedDateTime;
            }
            set
            {
                assignedDateTime = value;
            }
        }

        [DataMember(Name = "capabilityStatus")]
        public string CapabilityStatus
        {
            get
            {
                return capabilityStatus;
            }
            set
            {
                capabilityStatus = value;
            }
        }

        [DataMember(Name = "service")]
        public string Service
        {
            get
            {
                return service;
            }
            set
            {
                service = value;
            }
        }

        [DataMember(Name = "servicePlanId")]
        public string ServicePlanId
        {
            get
            {
                return servicePlanId;
            }
            set
            {
                servicePlanId = value;
            }
        }

        /// <summary>
        /// A null or non-plan argument becomes null through the `as` cast, so the typed overload
        /// returns false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as MsGraphAssignedPlan);
        }

        public override int GetHashCode()
        {
            // Overflow wraps instead of throwing, since the running product passes int range
            // within a few steps.
            unchecked
            {
                // Each null member adds 0, so with all four null the result is 17*31^4 = 15699857.
                // Changing any member after the instance is stored in a hash set or dictionary
                // moves it to another bucket.
                int hash = 17;
                hash = hash * 31 + (ServicePlanId != null ? ServicePlanId.GetHashCode() : 0);
                hash = hash * 31 + (AssignedDateTime != null ? AssignedDateTime.GetHashCode() : 0);
                hash = hash * 31 + (CapabilityStatus != null ? CapabilityStatus.GetHashCode() : 0);
                hash = hash * 31 + (Service != null ? Service.GetHashCode() : 0);
                return hash;
            }
        }

        public bool Equals(MsGraphAssignedPlan other)
        {
            if (other == null)
            {
                return false;
            }

            // && binds tighter than ||, so the same-reference test short-circuits the rest.
            // Otherwise string.Equals compares ordinally and treats two nulls as equal.
            return (object)this == other || string.Equals(ServicePlanId, other.ServicePlanId) && string.Equals(AssignedDateTime, other.AssignedDateTime) && string.Equals(CapabilityStatus, other.CapabilityStatus) && string.Equals(Service, other.Service);
        }
    }
}
