/*
 * Defines the usage statistics payload sent by the manager: SPAStatistics is the root, with
 * SPASystemInformation and SPACounters nested under it. The StatisticsRoot and StatisticsValue
 * attributes supply the output names, all under the same UsageActivityFrame group. Property names
 * therefore differ from output keys; for example, ManagedObject is written as MonitoringPlan.
 */
using System;
using Ellavan.Common.CollectorStatistics;
using Ellavan.Spa.Core;

namespace Ellavan.Spa.Sit.CollectUsageStatistics
{
    [StatisticsRoot("DataCollectorCounters", "UsageActivityFrame")]
    public class SPAStatistics
    {
        string _managedObject;
        string _itemId;
        [StatisticsValue("ProductId", "UsageActivityFrame")]
        public string ProductId => ProductInfo.Get().SubProductCode.ToString();
        [StatisticsValue("MonitoringPlan", "UsageActivityFrame")]
        public string ManagedObject
        {
            get { return _managedObject; }
            set { _managedObject = value; }
        }
        [StatisticsValue("ScopeItem", "UsageActivityFrame")]
        public string ItemId
        {
            get { return _itemId; }
            set { _itemId = value; }
        }
        /// <summary>
        /// Starts as an empty instance, so the nested object is non-null unless a caller sets null.
        /// </summary>
        SPASystemInformation _systemInformation = new SPASystemInformation();
        [StatisticsValue("SystemInformation", "UsageActivityFrame")]
        public SPASystemInformation SystemInformation
        {
            get { return _systemInformation; }
            set { _systemInformation = value; }
        }
        SPACounters _counters = new SPACounters();
        [StatisticsValue("Counters", "UsageActivityFrame")]
        public SPACounters SPACounters
        {
            get { return _counters; }
            set { _counters = value; }
        }
    }

    public class SPASystemInformation
    {
        string _sharePointVersion;
        [StatisticsValue("Version", "UsageActivityFrame")]
        public string SharePointVersion
        {
            get { return _sharePointVersion; }
            set { _sharePointVersion = value; }
        }
    }

    public class SPACounters
    {
        /// <summary>
        /// Nullable, so a missing source value stays null instead of becoming zero. The converter
        /// fills both counters only when the source has a value.
        /// </summary>
        int? _auditedFilesSize;
        [StatisticsValue("AuditedFilesSize_mb", "UsageActivityFrame")]
        public int? AuditedFilesSize
        {
            get { return _auditedFilesSize; }
            set { _auditedFilesSize = value; }
        }
        int? _siteCollectionsCount;
        [StatisticsValue("SiteCollectionsCount", "UsageActivityFrame")]
        public int? SiteCollectionsCount
        {
            get { return _siteCollectionsCount; }
            set { _siteCollectionsCount = value; }
        }
    }
}
