/*
 * Combines removal detection from AddRemoveAuditSystemSubscriptionPolicy with disable transitions
 * from EnableDisableAuditSystemSubscriptionPolicy, both filtered to one audit system. Every
 * modification is offered to both policies, so either one can raise the event.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    public partial class RemoveDisableAuditSystemSubscription : ConfigurationSubscription<AuditSystemSubscriptionEventArgs>
    {
        private static List<ISubscriptionPolicy<AuditSystemSubscriptionEventArgs>> CreateBasePolicies(Guid auditSystemGuidFilter)
        {
            var policies = new List<ISubscriptionPolicy<AuditSystemSubscriptionEventArgs>>();

            policies.Add(new AddRemoveAuditSystemSubscriptionPolicy(auditSystemGuidFilter, false));
            policies.Add(new EnableDisableAuditSystemSubscriptionPolicy(auditSystemGuidFilter, false));

            return policies;
        }
    }
}
