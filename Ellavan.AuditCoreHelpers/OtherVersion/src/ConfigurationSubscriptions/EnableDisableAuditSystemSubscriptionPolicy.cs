/*
 * Raises an event when the Enabled attribute of one audit system changes, under any managed
 * object, in the configured direction. With enablePolicy true it fires on a change from disabled
 * to enabled, and with false on a change from enabled to disabled. The initial-data snapshot of
 * the managed-objects tree only seeds a per-managed-object record of the last known state and
 * raises nothing. Later attribute changes go to the base class's TryParceAuditSystem.
 * TryCreateEventByAuditSystem compares the new value with the record, decides, and then stores the
 * new value.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.Common.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    public class EnableDisableAuditSystemSubscriptionPolicy : BaseAuditSystemSubscriptionPolicy
        , ISubscriptionPolicy<AuditSystemSubscriptionEventArgs>
    {
        public EnableDisableAuditSystemSubscriptionPolicy(Guid auditSystemGuid, bool enablePolicy)
            : base(auditSystemGuid)
        {
            // Keyed by managed-object Guid alone, because one policy follows only the audit system
            // given by AuditSystemGuid.
            _auditSystemLastStates = new Dictionary<Guid, bool>();
            _enablePolicy = enablePolicy;
        }

        readonly Dictionary<Guid, Boolean> _auditSystemLastStates;
        readonly bool _enablePolicy;

#region ISubscriptionPolicy<AuditSystemSubscriptionEventArgs> Members
        public override IEnumerable<IConfigServerSubscription> CreateSubscriptions()
        {
            var subscriptions = new List<IConfigServerSubscription>();

            var csm = ConfigSubscriptionsMgrFactory.GetInstance();

            // InitData plus Subnodes delivers the whole managed-objects tree once, which
            // InitialTrigger walks, and then attribute changes anywhere below it.
            EnumSubscribeOptions options = EnumSubscribeOptions.InitData | EnumSubscribeOptions.Node | EnumSubscribeOptions.Subnodes;

            IConfigServerSubscription s3 = csm.CreateSubscription(options, EnumNodeModifyContent.AttributesModified
                                                      , ConfigServerNames.ManagedObjectsPath, null);

            subscriptions.AddRange(new IConfigServerSubscription[] { s3 });

            return subscriptions;
        }

        public override bool TryCreateEvent(IConfigServerSubscription subscription, bool bInitialData, ISubscribeModification subscriptionModification, out AuditSystemSubscriptionEventArgs eventArgs)
        {
            eventArgs = null;

            // The initial snapshot only fills _auditSystemLastStates and never raises an event, so
            // state that already holds at startup is not reported as a change.
            if (bInitialData)
            {
                InitialTrigger(subscriptionModification);
                return false;
            }
            else if (subscriptionModification.ModifyMask == EnumNodeModifyContent.AttributesModified)
                return this.TryParceAuditSystem(subscriptionModification, out eventArgs);

            return false;
        }
#endregion

#region processing methods
        override protected bool TryCreateEventByAuditSystem(Guid moGuid, Guid asGuid, IACNode asNode, out AuditSystemSubscriptionEventArgs eventArgs)
        {
            eventArgs = null;

            //в случае, если модифицировался не атрибут "Включен",то выходим
            var enabledNode = asNode.CheckAttribute(ConfigServerHelpers.ConfigServerNames.AuditedSystemEnabledAttribute);
            // When the change does not carry the Enabled attribute, it returns without touching
            // the stored state.
            if (enabledNode == null) 
                return false;

            bool newEnabled = enabledNode.GetBool();

            Trace.TraceInformation("[CHANGED EVENT] ManagedObject {0} audit system {1} enabled state is {2}", moGuid, AuditSystemGuid, newEnabled);

            bool bTrigger = false;

            bool lastEnabled;
            // A managed object with no earlier record raises nothing on its first change; the
            // value is only recorded. Example with enablePolicy false: stored true, new false, so
            // it fires. A second false then finds false stored and does not fire.
            if (_auditSystemLastStates.TryGetValue(moGuid, out lastEnabled))
            {
                Trace.TraceInformation("[CHANGED EVENT] Euristic decality. Audit system {1} has been  in managed object {0} and was {2} in DB", moGuid, AuditSystemGuid, lastEnabled);
                if (_enablePolicy == true)
                {
                    bTrigger = newEnabled == true && lastEnabled == false; //new_state==enable
                }
                else
                {
                    bTrigger = newEnabled == false && lastEnabled == true;  //new_state==disable
                }

                if (bTrigger == true)
                    eventArgs = new AuditSystemSubscriptionEventArgs(moGuid, asGuid);
            }

            // Stored whether or not an event was raised, so the same value arriving again never
            // fires twice.
            _auditSystemLastStates[moGuid] = newEnabled;

            return bTrigger;
        }

        protected void InitialTrigger(ISubscribeModification subscriptionModification)
        {
            // Only the snapshot of the managed-objects root itself is used. Initial data for any
            // other path is ignored.
            if (subscriptionModification.Path.Equals(ConfigServerNames.ManagedObjectsPath) == false)
                return;

            IACNode root = subscriptionModification.ModifiedData;


            foreach (var mo_name in root.ChildrenDict.Keys)
            {
                IACNode moNode = root.ChildrenDict[mo_name];
                Guid moGuid;

                // Children whose names are not Guids are skipped, at both levels of the walk.
                if (GuidServices.TryParse(moNode.Name, out moGuid) == false)
                    continue;

                IACNode auditSystemRoot;

                if (moNode.ChildrenDict.TryGetValue(ConfigServerNames.AuditedSystemsRootName, out auditSystemRoot))
                {
                    foreach (var asGuidName in auditSystemRoot.ChildrenDict.Keys)
                    {
                        IACNode auditSystemNode = auditSystemRoot.ChildrenDict[asGuidName];

                        Guid asGuid;
                        if (GuidServices.TryParse(auditSystemNode.Name, out asGuid) == false)
                            continue;

                        // Only the audit system this policy follows is recorded. Entries without
                        // an Enabled attribute are left out, so their first later change will not
                        // fire.
                        if (AuditSystemGuid != asGuid)
                            continue;

                        //1. load attributes
                        var enabledAttribute = auditSystemNode.CheckAttribute(ConfigServerNames.AuditedSystemEnabledAttribute);
                        if (enabledAttribute == null)
                            continue;

                        bool isEnabled = enabledAttribute.GetBool();

                        //3. set states
                        _auditSystemLastStates[moGuid] = isEnabled;
                    }
                }
            }
        }

#endregion

    }
}
