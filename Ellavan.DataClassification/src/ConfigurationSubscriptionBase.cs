/*
 * Base for objects that watch one configuration-store path and turn its change notifications into
 * ConfigurationChanged events. The path, subscribe option and modify-content mask are fixed at
 * construction. Subscribe creates a subscription through the subscriptions manager, attaches the
 * handler and starts it. Each triggered batch is filtered one modification at a time through the
 * overridable ShouldRaiseEvent. Unsubscribe, and Dispose through it, detaches the handler and
 * removes the subscription from the manager.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification.Configuration;

namespace Ellavan.DataClassification
{
    public abstract class ConfigurationSubscriptionBase : IConfigurationSubscription, IDisposable
    {
        private IConfigServerSubscription subscription;

        private readonly ILogWriter logWriter;
        private readonly string xmlNodePath;
        private EnumSubscribeOptions option;
        private EnumNodeModifyContent nodeModifyContent;

        /// <summary>
        /// By default it subscribes with E_SUBSCRIBE_FIRST_LEAFS and asks for every kind of node
        /// change.
        /// </summary>
        protected ConfigurationSubscriptionBase(string xmlPath, ILogWriter logWriter, EnumSubscribeOptions enumSubscribeOptions = EnumSubscribeOptions.E_SUBSCRIBE_FIRST_LEAFS, EnumNodeModifyContent enumNodeModifyContent = EnumNodeModifyContent.E_NODE_MODIFY_ALL)
        {
            this.xmlNodePath = xmlPath;
            this.OptionForSubscribe(enumSubscribeOptions);
            this.NodeModifyContent(enumNodeModifyContent);
            this.logWriter = logWriter;
        }

        public event EventHandler<SubscriptionEventArgs> ConfigurationChanged;

        protected ILogWriter LogWriter => logWriter;

        private string PathForXmlNode()
        {
            return this.xmlNodePath;
        }

        private EnumSubscribeOptions OptionForSubscribe()
        {
            return this.option;
        }

        private void OptionForSubscribe(EnumSubscribeOptions enumSubscribeOptions)
        {
            this.option = enumSubscribeOptions;
        }

        private EnumNodeModifyContent NodeModifyContent()
        {
            return this.nodeModifyContent;
        }

        private void NodeModifyContent(EnumNodeModifyContent enumNodeModifyContent)
        {
            this.nodeModifyContent = enumNodeModifyContent;
        }

        public void Subscribe()
        {
            // Tearing down any earlier subscription first keeps a second Subscribe call from
            // leaving two live subscriptions that would each raise the event.
            Unsubscribe();
            subscription = GetSubscription();
            subscription.Triggered += OnSubscriptionTriggered;
            subscription.Start();
        }

        public void Unsubscribe()
        {
            if (subscription != null)
            {
                var subsMgr = ConfigSubscriptionsMgrFactory.GetInstance();
                subscription.Triggered -= OnSubscriptionTriggered;
                subsMgr.RemoveSubscription(subscription);
            }
        }

        public void Dispose()
        {
            Unsubscribe();
        }

        /// <summary>
        /// All modifications in a batch share one try block, so an exception from ShouldRaiseEvent
        /// or a handler is logged and the rest of that batch is skipped; bInitialData is passed
        /// through for derived filters.
        /// </summary>
        private void OnSubscriptionTriggered(IConfigServerSubscription subscription, bool bInitialData, IEnumerable<ISubscribeModification> subscriptionModifications)
        {
            LogWriter.TraceVerbose("Event raised from subscription");
            try
            {
                foreach (var subscriptionModification in subscriptionModifications)
                {
                    if (ShouldRaiseEvent(subscription, bInitialData, subscriptionModification))
                    {
                        ConfigurationChanged?.Invoke(this, new SubscriptionEventArgs(subscriptionModification));
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.TraceError(string.Format("Something went wrong while processing configuration change.\r\n{0}", ex));
            }
        }
        
        private IConfigServerSubscription GetSubscription()
        {
            var subscriptionManager = ConfigSubscriptionsMgrFactory.GetInstance();
            var subscription = subscriptionManager.CreateSubscription(OptionForSubscribe(), NodeModifyContent(), PathForXmlNode(), null);
            return subscription;
        }

        /// <summary>
        /// The mask is compared by equality, so only a modification whose mask is exactly creation,
        /// attribute change or drop raises the event; one with no ModifiedData never does.
        /// </summary>
        protected virtual bool ShouldRaiseEvent(IConfigServerSubscription subscription, bool bInitialData, ISubscribeModification subscriptionModification)
        {
            if (subscriptionModification.ModifiedData == null)
            {
                return false;
            }

            if (subscriptionModification.ModifyMask == EnumNodeModifyContent.E_NODE_CREATION || subscriptionModification.ModifyMask == EnumNodeModifyContent.E_NODE_ATTRIBUTE_CHANGED
                || subscriptionModification.ModifyMask == EnumNodeModifyContent.E_NODE_DROP)
            {
                return true;
            }

            return false;
        }
    }
}
