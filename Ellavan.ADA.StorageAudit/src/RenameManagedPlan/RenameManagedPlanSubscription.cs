/*
 * Watches the managed-plans container in the configuration server and raises CommandRaisedEvent
 * with a plan's id when that plan's container-name attribute changes to a new name. Subscribe
 * opens one subscription over the container and its subtree. The initial-data delivery only fills
 * mManagedPlans from the root node's children. Every later modification goes through TryTrigger,
 * which checks the path and id, compares the name with the cached one and stores the new name.
 * Unsubscribe or Dispose detaches the handler and removes the subscription.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ConfigServerHelpers;
using Ellavan.AuditCore;
using static Ellavan.AuditCore.Constants.ConfigurationServerConstants;
using Ellavan.AuditCoreHelpers;
using Ellavan.Common.Services;
using AuditCoreConfigServerNames = Ellavan.AuditCoreHelpers.ConfigServerHelpers.ConfigServerNames;

namespace Ellavan.ADA.StorageAudit.RenameManagedPlan
{
    public class RenameManagedPlanSubscription: IDisposable
    {
        private IConfigServerSubscription mSubscription;
        public event Action<string> CommandRaisedEvent;

        /// <summary>
        /// Maps a plan id, the last path segment, to the last name seen; InitialTrigger seeds it
        /// and TryTrigger keeps it current. Keys use the default case-sensitive string comparison.
        /// </summary>
        private readonly Dictionary<string, string> mManagedPlans = new Dictionary<string, string>();

		public RenameManagedPlanSubscription()
	    {
	    }

        private static readonly string mRootPath =
            string.Concat(ConfigServerNames.RootNames.AuditedSystems,
                ConfigServerNames.Splitter, RollBackSettings.ManagedObjectPlansContainerName);

        public void Subscribe()
        {
            var sm = ConfigSubscriptionsMgrFactory.GetInstance();
            // Watches attribute changes on the root path and every node below it.
            mSubscription = sm.CreateSubscription(EnumSubscribeOptions.Single | EnumSubscribeOptions.Subtree,
                EnumNodeModifyContent.MaskAttributes, mRootPath, null);
            // The handler is attached before Start so no trigger after starting goes unhandled.
            mSubscription.Triggered += OnConfigurationChanged;
            mSubscription.Start();
        }

        protected void OnConfigurationChanged(IConfigServerSubscription subscription, bool bInitialData,
            IEnumerable<ISubscribeModification> modifyEnum)
        {
            // Because the try wraps the loop, one failing modification skips the rest of that
            // batch.
            try
            {
                foreach (var subscriptionModification in modifyEnum)
                {
                    // Initial data only seeds the name cache and never raises the event.
                    if (bInitialData)
                    {
                        InitialTrigger(subscriptionModification);
                        continue;
                    }

                    if (!TryTrigger(subscriptionModification, out string managedPlanId, out string managedPlanName)) continue;

                    OnTrigger(managedPlanId, managedPlanName);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(
                    "Ellavan.ADA.RenameManagedPlan.SubscriptionFactory.SubscriptionTriggerEvent::OnConfigurationChanged error:{0}",
                    ex);
            }
        }

        protected bool TryTrigger(ISubscribeModification subscriptionModification, out string managedPlanId, out string managedPlanName)
        {
            managedPlanId = string.Empty;
            managedPlanName = string.Empty;

            // The mask must equal MaskAttributes exactly, so a modification that also reports
            // other kinds of change is ignored.
            if (subscriptionModification.ModifyMask != EnumNodeModifyContent.MaskAttributes)
                return false;

            // This prefix test ignores case, while InitialTrigger matches the root path exactly.
            if (!subscriptionModification.Path.StartsWith(mRootPath, StringComparison.OrdinalIgnoreCase))
                return false;

            // The separator is trimmed from both ends before splitting, and only a path of exactly
            // three pieces is accepted; the third piece is the plan id, so the container itself
            // and deeper nodes are rejected.
            var pathPieces = subscriptionModification.Path.Trim(ConfigServerNames.Splitter).Split(ConfigServerNames.Splitter);
            if (pathPieces.Length != 3)
                return false;

            managedPlanId = pathPieces[2];

            // The id must parse as a GUID; the parsed value itself is not used.
            if (!GuidServices.TryParse(managedPlanId, out var guidPlaceholder))
                return false;

            // A node without the container-name attribute is ignored, even though managedPlanId
            // has already been set; callers ignore the out values on false.
            var attributeData =
                subscriptionModification.ModifiedData.CheckAttribute(AuditCoreConfigServerNames.ContainerName);
            if (attributeData == null)
                return false;

            managedPlanName = attributeData.GetString();

            Trace.TraceInformation(
                "Ellavan.ADA.RenameManagedPlan.SubscriptionFactory.SubscriptionTriggerEvent::OnConfigurationChanged({0}) message:{1}",
                pathPieces[2], managedPlanName);

            var callEvent = false;

            // With "Plan A" cached, a new "plan a" raises nothing because case is ignored, while
            // "Plan B" raises the event. An id not yet cached always raises it.
            if (mManagedPlans.TryGetValue(managedPlanId, out string oldManagedPlanName))
            {
                Trace.TraceInformation(
                "Ellavan.ADA.RenameManagedPlan.SubscriptionFactory.SubscriptionTriggerEvent::OnConfigurationChanged({0}) old name:{1}",
                    pathPieces[2], oldManagedPlanName);

                callEvent = !managedPlanName.Equals(oldManagedPlanName, StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                Trace.TraceInformation(
                "Ellavan.ADA.RenameManagedPlan.SubscriptionFactory.SubscriptionTriggerEvent::OnConfigurationChanged({0}) old name is not found",
                    pathPieces[2]);

                callEvent = true;
            }

            // The cache is updated on every accepted change, including a case-only change, so the
            // next comparison uses this name.
            mManagedPlans[managedPlanId] = managedPlanName;
            return callEvent;
        }

        protected void InitialTrigger(ISubscribeModification subscriptionModification)
        {
            // Only the root node's own initial data is used, and its children are stored under
            // their keys without the GUID check.
            if (!subscriptionModification.Path.Equals(mRootPath))
                return;

            foreach (var ppManagedPlanPair in subscriptionModification.ModifiedData.ChildrenDict)
            {
                var attributeData =
                    ppManagedPlanPair.Value.CheckAttribute(AuditCoreConfigServerNames.ContainerName);

                if (attributeData == null)
                    continue;

                var managedPlanName = attributeData.GetString();
                mManagedPlans[ppManagedPlanPair.Key] = managedPlanName;
            }
        }

        protected void OnTrigger(string managedPlanId, string managedPlanName)
        {
            // Subscribers get only the plan id; with no subscribers this does nothing.
            CommandRaisedEvent?.Invoke(managedPlanId);
        }

        public void Unsubscribe()
        {
            // Calling this before Subscribe does nothing.
            if (mSubscription == null)
                return;

            var sm = ConfigSubscriptionsMgrFactory.GetInstance();
            mSubscription.Triggered -= OnConfigurationChanged;
            sm.RemoveSubscription(mSubscription);
	    }

        public void Dispose()
        {
            Unsubscribe();
	    }
	}
}
