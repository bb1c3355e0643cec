/*
 * Subscription policy that watches the data collection command node and turns changes there into
 * DataCollectionCommandEventArgs. CreateSubscriptions asks the shared subscriptions manager for
 * one subscription on that node covering attributes and children. TryCreateEvent then keeps only
 * changed commands addressed to this policy's container and audited system.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using System;
using System.Collections.Generic;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    public class DataCollectionCommandSubcriptionPolicy : ISubscriptionPolicy<DataCollectionCommandEventArgs>
    {
        #region Data

        /// <summary>
        /// Compared against each command's Container as a string, so it must be formatted exactly
        /// as the stored value.
        /// </summary>
        string _containerId;
        Guid _auditedSystemId;

        #endregion

        public DataCollectionCommandSubcriptionPolicy(string containerId, Guid auditedSystemId)
        {
            _containerId = containerId;
            _auditedSystemId = auditedSystemId;
        }

        #region ISubscriptionPolicy<DataCollectionCommandEventArgs> Members

        public IEnumerable<IConfigServerSubscription> CreateSubscriptions()
        {
            var subscriptions = new List<IConfigServerSubscription>();
            var subscriptionMgr = ConfigSubscriptionsMgrFactory.GetInstance();

            // Policy.Root
            IConfigServerSubscription subscription = subscriptionMgr.CreateSubscription(
                EnumSubscribeOptions.OPT_SUBSCR_ATTRIBUTES | EnumSubscribeOptions.OPT_SUBSCR_CHILDREN,
                EnumNodeModifyContent.MODIFY_CHANGED | EnumNodeModifyContent.MODIFY_CHANGED_ATTRIBUTES |
                    EnumNodeModifyContent.MODIFY_ADDED | EnumNodeModifyContent.MODIFY_DELETED,
                ConfigServerNames.ManagedObjectsDataCollectionCommandNodePath);
            // A single subscription is returned; the list form is what ConfigurationSubscription
            // iterates.
            subscriptions.Add(subscription);

            return subscriptions;
        }

        public bool TryCreateEvent(
            IConfigServerSubscription subscription,
            bool bInitialData,
            ISubscribeModification subscriptionModification,
            out DataCollectionCommandEventArgs eventArgs)
        {
            eventArgs = null;
            // Initial data delivered at subscribe time is ignored, so only commands changed
            // afterward raise events.
            if (bInitialData)
                return false;

            // The whole mask is compared with ==, so a mask combining both flags, or an added or
            // deleted node, is rejected even though the subscription asks for those kinds.
            if (subscriptionModification.ModifyMask == EnumNodeModifyContent.MODIFY_CHANGED_ATTRIBUTES ||
                subscriptionModification.ModifyMask == EnumNodeModifyContent.MODIFY_CHANGED)
            {
                // Other node types reported under the subscribed path are ignored.
                if (subscriptionModification.ModifiedData.NodeType.Equals(ConfigServerNames.ManagedObjectsDataCollectionCommandNodeType))
                {
                    // The command is built from the modified node and its path before the target
                    // checks run.
                    DataCollectionCommand command = DataCollectionCommands.CreateCommand(subscriptionModification.ModifiedData, subscriptionModification.Path);
                    // Both the audited system Guid and the container string must match; the string
                    // comparison is ordinal and case-sensitive.
                    if (command.AuditedSystem == _auditedSystemId)
                        if (command.Container == _containerId)
                        {
                            eventArgs = new DataCollectionCommandEventArgs(command);
                            return true;
                        }
                }
            }
            return false;
        }

        #endregion
    }
}
