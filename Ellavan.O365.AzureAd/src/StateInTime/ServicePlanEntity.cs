/*
 * A state-in-time entity for a service plan: its GUID, friendly name and AppliesTo text.
 */
using System;

namespace Ellavan.O365.AzureAd.StateInTime
{
    public class ServicePlanEntity:StateInTimeEntity
    {
        #region Properties

        public Guid PlanId { get; set; }

        public string PlanName { get; set; }

        public string AppliesTo { get; set; }

        #endregion
    }
}
