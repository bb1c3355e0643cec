using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common.Configuration.Model;

namespace Ellavan.O365.Teams.Collector
{
    /// <summary>
    /// Stamps each collected activity record with the monitoring plan and the scope item it was
    /// collected for; the collectors' updaters reshape the record further after this step.
    /// </summary>
    public class ActivityUpdater
    {
        private readonly ScopeItem scopeItem;
        private readonly string monitoringPlanId;
        private readonly string monitoringPlanName;

        public ActivityUpdater(ScopeItem scopeItem, string monitoringPlanId, string monitoringPlanName)
        {
            this.scopeItem = scopeItem;
            this.monitoringPlanId = monitoringPlanId;
            this.monitoringPlanName = monitoringPlanName;
        }

        /// <summary>
        /// Updates the node in place and returns it.
        /// </summary>
        public virtual IACNode Update(IACNode activityNode)
        {
            activityNode.SetAttribute("MonitoringPlanId", monitoringPlanId ?? string.Empty);
            activityNode.SetAttribute("MonitoringPlanName", monitoringPlanName ?? string.Empty);
            activityNode.SetAttribute("ItemId", scopeItem?.ItemId ?? string.Empty);
            activityNode.SetAttribute("ItemName", scopeItem?.FullName ?? string.Empty);
            return activityNode;
        }
    }
}
