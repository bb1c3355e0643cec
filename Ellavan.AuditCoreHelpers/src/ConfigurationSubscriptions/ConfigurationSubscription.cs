/*
 * Turns config-server subscriptions into a typed ConfigurationChanged event. The policies given to
 * the constructor create the server subscriptions on Subscribe. Each trigger then runs every
 * modification through every policy, and each policy that builds event args raises the event.
 * Subscribe first calls Unsubscribe, so the handler list is rebuilt each time rather than added
 * to. Unsubscribe and Dispose detach the handler and remove each subscription from the manager
 * that ConfigSubscriptionsMgrFactory returns.
 */
using Ellavan.AuditCore;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    public class ConfigurationSubscription<T> : IConfigurationSubscription<T> where T : EventArgs
    {
        public event EventHandler<T> ConfigurationChanged;

        readonly List<IConfigServerSubscription> _subscriptions = new List<IConfigServerSubscription>();
        readonly List<ISubscriptionPolicy<T>> _policies = new List<ISubscriptionPolicy<T>>();

        public ConfigurationSubscription(ISubscriptionPolicy<T> policy)
        {
            _policies.Add(policy);
        }

        public ConfigurationSubscription(IEnumerable<ISubscriptionPolicy<T>> policies)
        {
            _policies.AddRange(policies);
        }

        #region IConfigurationSubscription<T> Members

        public void Subscribe()
        {
            // Releases any earlier subscriptions, so calling Subscribe twice does not double the
            // server subscriptions or their handlers.
            Unsubscribe();
            foreach (ISubscriptionPolicy<T> policy in _policies)
            {
                foreach (IConfigServerSubscription subscription in policy.CreateSubscriptions())
                {
                    // The handler is attached before Start, so triggers raised once the
                    // subscription starts reach OnConfigurationChanged.
                    subscription.Triggered += new SubscriptionCallback_t(OnConfigurationChanged);
                    subscription.Start();
                    _subscriptions.Add(subscription);
                }
            }
        }

        public void Unsubscribe()
        {
            var subscriptionMgr = ConfigSubscriptionsMgrFactory.GetInstance();
            foreach (IConfigServerSubscription subscription in _subscriptions)
            {
                // A new delegate removes the one added in Subscribe because delegate equality
                // compares target and method.
                subscription.Triggered -= new SubscriptionCallback_t(OnConfigurationChanged);
                subscriptionMgr.RemoveSubscription(subscription);
            }
            // Cleared so a later Unsubscribe or Dispose does not remove the same subscriptions
            // again.
            _subscriptions.Clear();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Unsubscribe();
        }

        #endregion

        protected void OnConfigurationChanged(
            IConfigServerSubscription subscription,
            bool bInitialData,
            IEnumerable<ISubscribeModification> modifyEnum)
        {
            // Takes a local copy of the event; with no handler attached, modifications are not
            // even offered to the policies.
            var uiEventHandler = ConfigurationChanged;
            if (uiEventHandler == null)
            {
                return;
            }

            try
            {
                foreach (ISubscribeModification modification in modifyEnum)
                {
                    Trace.TraceInformation("{0} Modified", modification.Path);
                    // Every policy sees every modification, so two policies accepting one change
                    // raise the event twice.
                    foreach (ISubscriptionPolicy<T> policy in _policies)
                    {
                        T eventArgs;
                        if (policy.TryCreateEvent(subscription, bInitialData, modification, out eventArgs))
                            uiEventHandler(this, eventArgs);
                    }
                }
            }
            catch (Exception exc)
            {
                // An exception from a policy or handler is traced and not rethrown, and the rest
                // of this batch's modifications are skipped.
                Trace.TraceError("Policy.OnSubscribe exception: {0}", exc);
            }
        }
    }
}
