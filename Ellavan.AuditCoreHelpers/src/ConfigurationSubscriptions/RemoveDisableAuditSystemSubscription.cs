/*
 * Subscription that raises AuditSystemSubscriptionEventArgs when the given audited system is
 * removed from, or disabled under, a managed object. It does this by combining two policies, each
 * with its flag set to false.
 */
using Ellavan.AuditCore;
using System;
using System.Collections.Generic;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    public partial class RemoveDisableAuditSystemSubscription : ConfigurationSubscription<AuditSystemSubscriptionEventArgs>
    {
        public RemoveDisableAuditSystemSubscription(Guid auditSystemGuid)
            : base(CreatePolicies(auditSystemGuid))
        {
        }

        #region Casting

        /// <summary>
        /// Both policies see every modification, so a single change can raise an event from each,
        /// in this list order.
        /// </summary>
        static List<ISubscriptionPolicy<AuditSystemSubscriptionEventArgs>> CreatePolicies(Guid auditSystemGuid)
        {
            var policies = new List<ISubscriptionPolicy<AuditSystemSubscriptionEventArgs>>();
            policies.Add(new AddRemoveAuditSystemSubscriptionPolicy(
                auditSystemGuid,
                false // Removed event
                ));
            policies.Add(new EnableDisableAuditSystemSubscriptionPolicy(
                auditSystemGuid,
                false // Disable event
                ));
            return policies;
        }

        #endregion
    }
}
