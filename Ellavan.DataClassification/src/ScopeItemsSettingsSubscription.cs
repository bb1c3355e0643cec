/*
 * Subscribes to the monitoring plans subtree and raises an event in two cases: scope items nodes
 * are added or deleted, or attributes change on the monitoring plan node or on a node whose type
 * the supported item types accept. Each notification that carries data is traced before the checks
 * run.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCore.ConfigServer;
using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Interfaces;

namespace Ellavan.DataClassification
{
    public class ScopeItemsSettingsSubscription : ConfigurationSubscriptionBase
    {
        private readonly IDdcSupportedMonitoringPlanItemTypes _supportedMonitoringPlanItemTypes;

        /// <summary>
        /// Listens to the whole subtree for attribute, child, added and deleted changes;
        /// ShouldRaiseEvent does the narrowing.
        /// </summary>
        public ScopeItemsSettingsSubscription(IDdcSupportedMonitoringPlanItemTypes supportedMonitoringPlanItemTypes,ILogWriter logWriter)  
            :base(ConfigStorePaths.MonitoringPlansNodePath, logWriter, EnumSubscribeOptions.ssoSubtreeNodes,
                    EnumNodeModifyContent.mcAttributes | EnumNodeModifyContent.mcChild | EnumNodeModifyContent.mcAdded |
                    EnumNodeModifyContent.mcDeleted)
        {
            _supportedMonitoringPlanItemTypes = supportedMonitoringPlanItemTypes;
        }

        protected override bool ShouldRaiseEvent(IConfigServerSubscription subscription, bool bInitialData,
            ISubscribeModification subscriptionModification)
        {
            // Checked first because every test below reads ModifiedData.NodeType.
            // base.ShouldRaiseEvent is never called, so bInitialData plays no part here.
            if (subscriptionModification.ModifiedData == null)
                return false;

            LogWriter.TraceInformation("Configuration subscription node {0} modifymask:{1}",
                subscriptionModification.Path, subscriptionModification.ModifyMask);
            if (IsModifyScopeItemsNode(subscriptionModification))
                return true;


            if (IsModifyMonitoringPlansAttributes(subscriptionModification) ||
                IsModifyMonitoringPlansNode(subscriptionModification))
                return true;

            return false;
        }

        private bool IsModifyScopeItemsNode(ISubscribeModification subscriptionModification)
        {
            // The node type comparison ignores case, so a root name that differs only in casing
            // still matches.
            return EnumHelper.HasFlag(subscriptionModification.ModifyMask, EnumNodeModifyContent.mcAdded | EnumNodeModifyContent.mcDeleted) &&
                   subscriptionModification.ModifiedData.NodeType.Equals(ConfigStorePaths.ScopeItemsRootName,
                       System.StringComparison.OrdinalIgnoreCase);
        }

        private bool IsModifyMonitoringPlansAttributes(ISubscribeModification subscriptionModification)
        {
            // Unlike the other two checks, this one matches the node type through
            // HasSupportedItemType, not through a case-insensitive string comparison.
            return EnumHelper.HasFlag(subscriptionModification.ModifyMask,EnumNodeModifyContent.mcAttributes) && _supportedMonitoringPlanItemTypes.HasSupportedItemType(subscriptionModification.ModifiedData.NodeType);
        }

        private bool IsModifyMonitoringPlansNode(ISubscribeModification subscriptionModification)
        {
            return EnumHelper.HasFlag(subscriptionModification.ModifyMask, EnumNodeModifyContent.mcAttributes) && subscriptionModification.ModifiedData.NodeType.Equals(ConfigStorePaths.MonitoringPlanNodeType, System.StringComparison.OrdinalIgnoreCase);
        }



    }
}
