/*
 * Holds only the GUID identifying a service plan.
 */
using System;

namespace Ellavan.O365.AzureAd.StateInTime
{
    public class ServicePlan
    {
        #region Properties

        public Guid ServicePlanId { get; set; }

        #endregion
    }
}
