/*
 * Policy that chooses which config server subscriptions to open and turns each notification into
 * typed event arguments, returning false when no event should be raised.
 */
using Ellavan.AuditCore;
using System;
using System.Collections.Generic;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    public interface ISubscriptionPolicy<T> where T : EventArgs
    {
        IEnumerable<IConfigServerSubscription> CreateSubscriptions();
        bool TryCreateEvent(
            IConfigServerSubscription subscription,
            bool bInitialData,
            ISubscribeModification subscriptionModification,
            out T eventArgs);
    }
}
