/*
 * Turns config-server notifications under the managed-objects path into audit-system events for a
 * single audit-system Guid, in either add or delete mode chosen at construction.
 * CreateSubscriptions registers one child-only subscription limited to the chosen change kind.
 * TryCreateEvent keeps only modifications of that kind and hands them to the base path parser,
 * which calls back into TryCreateEventByAuditSystem. In add mode that callback also requires the
 * node's enabled attribute to be present and true.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using System;
using System.Collections.Generic;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    public class AddRemoveAuditSystemSubscriptionPolicy : BaseAuditSystemSubscriptionPolicy
    {
        private readonly bool _isForAdding;
        private readonly EnumNodeModifyContent _modifyContent;

        public AddRemoveAuditSystemSubscriptionPolicy(Guid auditSystemGuid, bool addPolicy)
            :base(auditSystemGuid)
        {
            _isForAdding = addPolicy;
            // The same value filters both the server subscription and the incoming mask in
            // TryCreateEvent, so the two always agree.
            _modifyContent = addPolicy ? EnumNodeModifyContent.eAdd : EnumNodeModifyContent.eDelete;
        }

        public override IEnumerable<IConfigServerSubscription> CreateSubscriptions()
        {
            IConfigServerSubscription serverSubscription;
            var subscriptions = new List<IConfigServerSubscription>();

            serverSubscription = ConfigSubscriptionsMgrFactory.GetInstance().CreateSubscription(
                                        EnumSubscribeOptions.eReadData | EnumSubscribeOptions.eChildrenOnly,
                                        _modifyContent,
                                        ConfigServerNames.ManagedObjectsPath,
                                        null
                                        );
            subscriptions.Add(serverSubscription);

            return subscriptions;
        }

        public override bool TryCreateEvent(IConfigServerSubscription subscription, bool bInitialData, ISubscribeModification subscriptionModification, out AuditSystemSubscriptionEventArgs eventArgs)
        {
            // This is an equality test, not a bit test, so a modification whose mask combines this
            // flag with others is dropped. bInitialData is not consulted, so initial data goes
            // through the same filter.
            if (subscriptionModification.ModifyMask == _modifyContent)
            {
                return TryParceAuditSystem(subscriptionModification, out eventArgs);
            }

            eventArgs = null;
            return false;
        }
        protected override bool TryCreateEventByAuditSystem(Guid moGuid, Guid asGuid, IACNode asNode, out AuditSystemSubscriptionEventArgs eventArgs)
        {
            if (_isForAdding) // Add AS
            {
                // skip adding AS if it disabled
                eventArgs = null;
                // A missing attribute counts as disabled. In delete mode nothing is checked, so a
                // removal is reported whatever the node holds.
                var enableAttribute = asNode.CheckAttribute(ConfigServerNames.AuditedSystemEnabledAttribute);
                if (enableAttribute == null)
                    return false;
                if (!enableAttribute.GetBool())
                    return false;
            }

            eventArgs = new AuditSystemSubscriptionEventArgs(moGuid, asGuid);

            return true;
        }
    }
}
