/*
 * Follows the enabled attribute of one audited system under every managed object and reports one
 * kind of transition, enabling or disabling, chosen by a constructor flag. Initial data only seeds
 * a map of last-known values per managed object. Later attribute changes are handed to the base
 * class parsing. TryCreateEventByAuditSystem compares each reported value with the remembered one,
 * raises an event only for the wanted transition, and stores the new value.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.Common.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    public class EnableDisableAuditSystemSubscriptionPolicy : BaseAuditSystemSubscriptionPolicy, ISubscriptionPolicy<AuditSystemSubscriptionEventArgs>
    {
        #region Data

        /// <summary>
        /// Last known enabled value of the watched audited system per managed object; an object
        /// missing from the map produces no event on its first change and is only recorded.
        /// </summary>
        readonly Dictionary<Guid, bool> _moGuidAsEnabled;
        /// <summary>
        /// True reports false-to-true transitions; false reports true-to-false.
        /// </summary>
        readonly bool _enablePolicy;
        
        #endregion

        public EnableDisableAuditSystemSubscriptionPolicy(Guid auditSystemGuid, bool enablePolicy)
            : base(auditSystemGuid)
        {
            _moGuidAsEnabled = new Dictionary<Guid, bool>();
            _enablePolicy = enablePolicy;
        }

        #region ISubscriptionPolicy<AuditSystemSubscriptionEventArgs> Members

        /// <summary>
        /// One deep subscription on the managed-objects root for attribute changes only, so added
        /// or deleted nodes are not reported by it.
        /// </summary>
        public override IEnumerable<IConfigServerSubscription> CreateSubscriptions()
        {
            var subscriptions = new List<IConfigServerSubscription>();
            var subscriptionMgr = ConfigSubscriptionsMgrFactory.GetInstance();

            // Policy.Root
            IConfigServerSubscription subscriptionEnabled = subscriptionMgr.CreateSubscription(
                EnumSubscribeOptions.OPT_SUBSCR_CHILDREN_DEEP | EnumSubscribeOptions.OPT_SUBSCR_ATTRIBUTES,
                EnumNodeModifyContent.MODIFY_CHANGED_ATTRIBUTES,
                ConfigServerNames.ManagedObjectsPath);
            subscriptions.Add(subscriptionEnabled);

            return subscriptions;
        }

        public override bool TryCreateEvent(
            IConfigServerSubscription subscription,
            bool bInitialData,
            ISubscribeModification subscriptionModification,
            out AuditSystemSubscriptionEventArgs eventArgs)
        {
            eventArgs = null;
            if (bInitialData)
            {
                // The state at subscribe time only fills the map and never raises an event.
                InitialTrigger(subscriptionModification);
                return false;
            }

            // Any mask other than exactly MODIFY_CHANGED_ATTRIBUTES is ignored.
            if (subscriptionModification.ModifyMask == EnumNodeModifyContent.MODIFY_CHANGED_ATTRIBUTES)
            {
                if (TryParceAuditSystem(subscriptionModification, out eventArgs))
                    return true;
            }

            return false;
        }

        protected override bool TryCreateEventByAuditSystem(Guid moGuid, Guid asGuid, IACNode asNode, out AuditSystemSubscriptionEventArgs eventArgs)
        {
            eventArgs = null;
            // Without the enabled attribute there is no event and the map is left unchanged.
            IACNodeAttribute auditeSystemEnabled = asNode.CheckAttribute(ConfigServerNames.AuditedSystemEnabledAttribute);
            if (auditeSystemEnabled == null)
                return false;

            bool enabled = auditeSystemEnabled.GetBool();
            Trace.TraceInformation("SubscriptionModifyAuditSystem: MO = {0}, AS = {1}, Enabled = {2}", moGuid, AuditSystemGuid, enabled);

            var areAttributesDifferent = false;
            bool prevEnabled;
            if (_moGuidAsEnabled.TryGetValue(moGuid, out prevEnabled))
            {
                Trace.TraceInformation("CurrentSubscription: MO = {0}, AS = {1}, Enabled = {2}", moGuid, AuditSystemGuid, prevEnabled);
                // Example: with _enablePolicy false, previous true and new false raise an event;
                // previous false with new false or true raise none.
                if (_enablePolicy)
                    areAttributesDifferent = enabled && !prevEnabled;
                else
                    areAttributesDifferent = !enabled && prevEnabled;

                if (areAttributesDifferent)
                    eventArgs = new AuditSystemSubscriptionEventArgs(moGuid, asGuid);
            }
            // Recorded whether or not an event was raised, so the next change is compared with
            // this value.
            _moGuidAsEnabled[moGuid] = enabled;
            return areAttributesDifferent;
        }

        protected void InitialTrigger(ISubscribeModification subscriptionModification)
        {
            // Only a snapshot of the managed-objects root is scanned; initial data for any other
            // path is ignored.
            if (!subscriptionModification.Path.Equals(ConfigServerNames.ManagedObjectsPath))
                return;

            IACNode managedObjectsRoot = subscriptionModification.ModifiedData;
            foreach (string guidStr in managedObjectsRoot.ChildrenDict.Keys)
            {
                IACNode guidNode = managedObjectsRoot.ChildrenDict[guidStr];
                Guid moGuid;
                // Children whose names are not Guids are skipped, as are managed objects with no
                // audited-systems child.
                if (!GuidServices.TryParse(guidNode.Name, out moGuid))
                    continue;

                IACNode auditSystems;
                if (!guidNode.ChildrenDict.TryGetValue(ConfigServerNames.AuditedSystemsRootName, out auditSystems))
                    continue;

                foreach (string asNodeName in auditSystems.ChildrenDict.Keys)
                {
                    IACNode asNode = auditSystems.ChildrenDict[asNodeName];
                    Guid asGuid;
                    if (!GuidServices.TryParse(asNode.Name, out asGuid))
                        continue;

                    // Only the audited system this policy was built for is recorded.
                    if (AuditSystemGuid != asGuid)
                        continue;

                    // Audited systems without the enabled attribute are left out of the map, so
                    // their first later change raises nothing.
                    IACNodeAttribute auditeSystemEnabled = asNode.CheckAttribute(ConfigServerNames.AuditedSystemEnabledAttribute);
                    if (auditeSystemEnabled == null)
                        continue;

                    bool enabled = auditeSystemEnabled.GetBool();
                    _moGuidAsEnabled[moGuid] = enabled;
                }
            }
        }

        #endregion
    }
}
