using System;

namespace Ellavan.O365.AzureAd.StateInTime
{
    /// <summary>
    /// One enabled service plan within a numbered set; every plan enabled by one assigned license
    /// shares the same set id.
    /// </summary>
    public class LicenseToPlanEntity : StateInTimeEntity
    {
        private long id;

        /// <summary>
        /// Gets or sets id of the license to service plan assignment.
        /// </summary>
        public long Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Groups the rows created from a single assigned license.
        /// </summary>
        private long servicePlanSetId;

        /// <summary>
        /// Gets or sets id of the service plan set that this assignment belongs to.
        /// </summary>
        public long ServicePlanSetId
        {
            get { return servicePlanSetId; }
            set { servicePlanSetId = value; }
        }

        private Guid servicePlanId;

        /// <summary>
        /// Gets or sets ServicePlanId.
        /// </summary>
        public Guid ServicePlanId
        {
            get { return servicePlanId; }
            set { servicePlanId = value; }
        }
    }
}
