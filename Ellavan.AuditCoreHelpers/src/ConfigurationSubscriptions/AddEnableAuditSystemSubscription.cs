/*
 * Builds a configuration subscription from two audit-system policies created for the same Guid,
 * both with their flag set to true. AddRemoveAuditSystemSubscriptionPolicy therefore runs in its
 * adding mode.
 */
using Ellavan.AuditCore;
using System;
using System.Collections.Generic;


namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    public class AddEnableAuditSystemSubscription : ConfigurationSubscription<AuditSystemSubscriptionEventArgs>
    {
        public AddEnableAuditSystemSubscription(Guid managedObjectsGuid)
            : base(CreateAuditSystemSubscriptions(managedObjectsGuid))
        {
        }

        /// <summary>
        /// Static because it runs as the argument to the base constructor, before the instance
        /// exists. The add/remove policy compares this Guid against the audit-system segment of
        /// modified paths.
        /// </summary>
        private static List<ISubscriptionPolicy<AuditSystemSubscriptionEventArgs>> CreateAuditSystemSubscriptions(Guid managedObjectsGuid)
        {
            return
                new List<ISubscriptionPolicy<AuditSystemSubscriptionEventArgs>>
            {
                {
                    new AddRemoveAuditSystemSubscriptionPolicy(managedObjectsGuid, true)
                },
                {
                    new EnableDisableAuditSystemSubscriptionPolicy(managedObjectsGuid, true)
                }
            };
        }
    }

}
