/*
 * Binds ConfigurationSubscription to one DataCollectionCommandSubcriptionPolicy for a given
 * container and audited system. Subscribe must still be called before events arrive.
 */
using Ellavan.AuditCore;
using System;
using System.Collections.Generic;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    public partial class DataCollectionCommandSubscription : ConfigurationSubscription<DataCollectionCommandEventArgs>
    {
        public DataCollectionCommandSubscription(string containerId, Guid auditedSystemId)
            : base(CreatePolicies(containerId, auditedSystemId))
        {
        }

        #region Casting

        /// <summary>
        /// Static because it runs in the base constructor call, before this instance exists.
        /// </summary>
        static List<ISubscriptionPolicy<DataCollectionCommandEventArgs>> CreatePolicies(string containerId, Guid auditedSystemId)
        {
            var policies = new List<ISubscriptionPolicy<DataCollectionCommandEventArgs>>();
            policies.Add(new DataCollectionCommandSubcriptionPolicy(containerId, auditedSystemId));
            return policies;
        }

        #endregion

    }
}
