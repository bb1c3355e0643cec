/*
 * Reports an audit system being added to or removed from a managed object, in one of two modes
 * fixed at construction. It subscribes to grandchild changes under the managed objects path. Only
 * modifications whose mask equals the mode's mask get through. Those are handed to the base class
 * path parser, which calls back into TryCreateEventByAuditSystem for the final decision.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    /// <summary>
    /// Обеспечивает подписку на добавление/удаление аудит системы в аудируемых объектах
    /// /ManagedObjects/{managedObjectGuid}/AuditedSystems/{auditSystemGuid}
    /// </summary>
    public class AddRemoveAuditSystemSubscriptionPolicy : BaseAuditSystemSubscriptionPolicy
    {
        readonly bool _addRemvPolicy;
        readonly EnumNodeModifyContent _modifyMask;
        public AddRemoveAuditSystemSubscriptionPolicy(Guid auditSystemGuid, bool addPolicy) : base(auditSystemGuid)
        {
            _addRemvPolicy = addPolicy;
            // A modification whose mask combines this flag with another fails the equality test in
            // TryCreateEvent and is dropped.
            _modifyMask = (_addRemvPolicy ? EnumNodeModifyContent.mcEditing : EnumNodeModifyContent.mcDeleting);
        }

        public override IEnumerable<IConfigServerSubscription> CreateSubscriptions()
        {
            IConfigServerSubscription vkSubscription;
            List<IConfigServerSubscription> result = new List<IConfigServerSubscription>();
            vkSubscription = ConfigSubscriptionsMgrFactory.GetInstance().CreateSubscription(
                            EnumSubscribeOptions.soGrandChildrenChange,
                            _modifyMask, 
                            ConfigServerNames.ManagedObjectsPath,
                            null);
            result.Add(vkSubscription);
            return result;
        }

        /// <summary>
        /// The initial-data flag is not consulted, so initial modifications are judged by the same
        /// mask test as later ones.
        /// </summary>
        public override bool TryCreateEvent(IConfigServerSubscription subscription, bool bInitialData, 
            ISubscribeModification subscriptionModification, out AuditSystemSubscriptionEventArgs eventArgs)
        {
            if (subscriptionModification.ModifyMask == _modifyMask)
            {
                return TryParceAuditSystem(subscriptionModification, out eventArgs);
            }
            eventArgs = null;
            return false;
        }

        protected override bool TryCreateEventByAuditSystem(Guid moGuid, Guid asGuid, 
            IACNode asNode, out AuditSystemSubscriptionEventArgs eventArgs)
        {
            // In add mode, an event is raised only when the node carries the enabled attribute and
            // it reads true; a missing attribute or a false value means no event. Remove mode
            // raises the event without looking at the node.
            if (_addRemvPolicy)
            {
                eventArgs = null;
                IACNodeAttribute subscriptionAttribute = asNode.CheckAttribute(ConfigServerNames.AuditedSystemEnabledAttribute);
                if (subscriptionAttribute == null)
                {
                    return false;
                }
                else
                {
                    bool subscriptionMode = subscriptionAttribute.GetBool();
                    if (!subscriptionMode)
                    {
                        return false;
                    }
                }
            }
            eventArgs = new AuditSystemSubscriptionEventArgs(moGuid, asGuid);
            return true;
        }
    }
}
