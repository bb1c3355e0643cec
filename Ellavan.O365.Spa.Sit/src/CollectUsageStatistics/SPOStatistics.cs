/*
 * Root record of usage statistics for one scope item: it pairs the managed-object and item
 * identifiers with nested counters and system information, all tagged for the UsageActivityFrame
 * frame. The nested objects start as empty instances, so a record built without them still exposes
 * non-null children.
 */
using Ellavan.Common.CollectorStatistics;
using Ellavan.O365.Spa.Core;

namespace Ellavan.O365.Spa.Sit.CollectUsageStatistics
{
    [StatisticsRoot("DataCollectorCounters", "UsageActivityFrame")]
    public class SPOStatistics
    {
        private string _managedObject;
        private string _itemId;

        private SPOCounters _SPOCounters = new SPOCounters();
        private SPOSystemInformation _systemInformation = new SPOSystemInformation();

        /// <summary>
        /// This is computed from ProductInfo on every read and never stored, so it has no setter
        /// and the converter never assigns it.
        /// </summary>
        [StatisticsValue("ProductId", "UsageActivityFrame")]
        public string ProductId => ProductInfo.Get().SubProductCode.ToString();

        [StatisticsValue("MonitoringPlan", "UsageActivityFrame")]
        public string ManagedObject
        {
            get => _managedObject;
            set => _managedObject = value;
        }

        [StatisticsValue("ScopeItem", "UsageActivityFrame")]
        public string ItemId
        {
            get => _itemId;
            set => _itemId = value;
        }

        [StatisticsValue("Counters", "UsageActivityFrame")]
        public SPOCounters SPOCounters { get => _SPOCounters; set => _SPOCounters = value; }

        [StatisticsValue("SystemInformation", "UsageActivityFrame")]
        public SPOSystemInformation SystemInformation { get => _systemInformation; set => _systemInformation = value; }
    }
}
