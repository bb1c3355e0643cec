/*
 * Data contract for a service plan entry, mapping four camelCase JSON keys to properties backed by
 * private fields. Data-contract serializers read and write only the members marked DataMember.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.Common.MicrosoftGraph
{
    [DataContract]
    public class MsGraphServicePlanInfo
    {
        /// <summary>
        /// Nullable, so an entry without servicePlanId stays null instead of becoming Guid.Empty.
        /// </summary>
        private Guid? _servicePlanId;
        private string _servicePlanName;
        private string _provisioningStatus;
        private string _appliesTo;

        /// <summary>
        /// The Name values set the exact JSON key, so the property names can differ in case from
        /// the payload.
        /// </summary>
        [DataMember(Name = "servicePlanId")]
        public Guid? ServicePlanId
        {
            get
            {
                return _servicePlanId;
            }
            set
            {
                _servicePlanId = value;
            }
        }

        [DataMember(Name = "servicePlanName")]
        public string ServicePlanName
        {
            get
            {
                return _servicePlanName;
            }
            set
            {
                _servicePlanName = value;
            }
        }

        [DataMember(Name = "provisioningStatus")]
        public string ProvisioningStatus
        {
            get
            {
                return _provisioningStatus;
            }
            set
            {
                _provisioningStatus = value;
            }
        }

        [DataMember(Name = "appliesTo")]
        public string AppliesTo
        {
            get
            {
                return _appliesTo;
            }
            set
            {
                _appliesTo = value;
            }
        }
    }
}
