/*
 * Turns configuration-server notifications into typed events by pairing config-server
 * subscriptions with one or more policies that both create those subscriptions and decide which
 * changes become events. Subscribe asks every policy for its subscriptions, wires each one to
 * OnConfigurationChanged, starts it and keeps it. Each later notification is offered to every
 * policy, and each event a policy builds is raised through ConfigurationChanged. Unsubscribe, also
 * called from Dispose and at the start of Subscribe, detaches and releases everything held in
 * _subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Ellavan.Common;
using Ellavan.AuditCore;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    /// <summary>
    /// <para>Сlass for creation PBL configuration subscription
    /// Инфраструктура для подписки на настройки PBL</para>
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ConfigurationSubscription<T> : IConfigurationSubscription<T>, IDisposable
        where T: EventArgs
    {
#region fields
        /// <summary>
        /// Holds the live subscriptions between Subscribe and Unsubscribe. The list is emptied on
        /// every Unsubscribe, so it only ever holds the set from the latest Subscribe.
        /// </summary>
        private readonly List<IConfigServerSubscription> _subscriptions = new List<IConfigServerSubscription>();
        private readonly List<ISubscriptionPolicy<T>> _subscriptionPolicies = new List<ISubscriptionPolicy<T>>();
        /// <summary>
        /// Backing delegate for ConfigurationChanged. It is only swapped whole by the
        /// compare-exchange loops below, so readers can copy it and call the copy.
        /// </summary>
        private EventHandler<T> _configurationChanged;
#endregion

#region .ctor
        /// <summary>
        /// <para>Class constructor
        /// Конструктор класса создания подписки</para>
        /// </summary>
        public ConfigurationSubscription(ISubscriptionPolicy<T> policy)
        {
            _subscriptionPolicies.Add(policy);
        }

        /// <summary>
        /// <para>Class constructor
        /// Конструктор класса создания подписки</para>
        /// </summary>
        public ConfigurationSubscription(IEnumerable<ISubscriptionPolicy<T>> policies)
        {
            _subscriptionPolicies.AddRange(policies);

        }
#endregion

#region properties
        /// <summary>
        /// <para>Configuration changed event
        /// Событие изменения настройки</para>
        /// </summary>
        public event EventHandler<T> ConfigurationChanged
        {
            add
            {
                // Lock-free add: build a new combined delegate from the value just read and store
                // it only if the field still holds that value. If another thread changed the field
                // in between, CompareExchange returns that newer value and the loop retries with
                // it, so no concurrent add or remove is lost.
                EventHandler<T> prev_handler;
                EventHandler<T> cur_handler = _configurationChanged;
                do
                {
                    prev_handler = cur_handler;
                    EventHandler<T> new_handler = (EventHandler<T>)Delegate.Combine(prev_handler, value);
                    cur_handler = System.Threading.Interlocked.CompareExchange(ref _configurationChanged, new_handler, prev_handler);
                } while (cur_handler != prev_handler);
            }
            remove
            {
                // Same compare-exchange retry as the add accessor, using Delegate.Remove. Removing
                // a handler that was never added leaves the delegate as it was.
                EventHandler<T> prev_handler;
                EventHandler<T> cur_handler = _configurationChanged;
                do
                {
                    prev_handler = cur_handler;
                    EventHandler<T> new_handler = (EventHandler<T>)Delegate.Remove(prev_handler, value);
                    cur_handler = System.Threading.Interlocked.CompareExchange(ref _configurationChanged, new_handler, prev_handler);
                } while (cur_handler != prev_handler);

            }       
        }

#endregion

#region IConfigurationSubscription Members
        /// <summary>
        /// Subscribe to node modification
        /// </summary>
        public void Subscribe()
        {
            // Releasing first means calling Subscribe twice does not leave the earlier
            // subscriptions running or attach the handler twice.
            Unsubscribe();

            foreach (var policy in _subscriptionPolicies)
            {
                foreach (var s in policy.CreateSubscriptions())
                {
                    // The handler is attached before Start, so a subscription already has its
                    // handler by the time it is started.
                    s.Triggered += OnConfigurationChanged;
                    s.Start();
                    _subscriptions.Add(s);
                }
            }
        }

        /// <summary>
        /// Remove subscruption if need to
        /// </summary>
        public void Unsubscribe()
        {
            IConfigServerSubscription s;

            // Subscriptions are handed back to the shared manager from
            // ConfigSubscriptionsMgrFactory, the same one the policies use to create them.
            var csm = ConfigSubscriptionsMgrFactory.GetInstance();
            foreach (var _subscription in _subscriptions)
            {
                s = _subscription;
                s.Triggered -= OnConfigurationChanged;
                csm.RemoveSubscription(s);
            }

            _subscriptions.Clear();
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Unsubscribe();
        }
#endregion

#region processing methods
        /// <summary>
        /// Событие изменения настроек
        /// </summary>
        /// <param name="subscription"></param>
        /// <param name="bInitialData"></param>
        /// <param name="modifyEnum"></param>
        protected void OnConfigurationChanged(IConfigServerSubscription subscription, bool bInitialData, IEnumerable<ISubscribeModification> modifyEnum)
        {
            // Local copy, so a concurrent remove cannot empty the field between the null check and
            // the call. With no listeners it returns before any policy runs, so policies that
            // record state inside TryCreateEvent see nothing during that time.
            EventHandler<T> handler = _configurationChanged;
            if (handler == null) return;

            try
            {
                foreach (var subscriptionModification in modifyEnum)
                {
                    Trace.TraceInformation("[CHANGED EVENT] Configuration node {0}", subscriptionModification.Path);

                    // One modification can raise several events, one for each policy that accepts
                    // it. With the two policies of RemoveDisableAuditSystemSubscription, one
                    // change can produce up to two calls.
                    foreach (var policy in _subscriptionPolicies)
                    {
                        T eventArgs;
                        if (policy.TryCreateEvent(subscription, bInitialData, subscriptionModification, out eventArgs))
                        {
                            handler(this, eventArgs);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from a policy or a handler is only traced. The rest of the
                // modifications in this notification are then skipped, and nothing reaches the
                // caller of the subscription.
                Trace.TraceError("Error in ObjectChangeSubscription.OnConfigurationChanged:  {0}", ex);
            }
        }          
        #endregion
    }
}
