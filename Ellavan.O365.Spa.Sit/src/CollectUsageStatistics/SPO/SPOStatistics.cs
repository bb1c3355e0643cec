/*
 * Defines the shape of SharePoint Online usage statistics as they are reported, plus a converter
 * that fills that shape from SPOUsageStatistics. Each property carries a StatisticsValue name in
 * the "UsageActivityFrame" group, and the root type nests a counters object and a system
 * information object. The converter copies the item ids, the three counters and the app
 * authentication flag. Nullable counters let values that were not collected pass through
 * unchanged.
 */
using Ellavan.Common.CollectorStatistics;
using Ellavan.O365.Spa.Core;
using Ellavan.O365.Spa.Core.UsageStatistics;
using Ellavan.Spa.Common.Converter;
using System;

namespace Ellavan.O365.Spa.Sit.CollectUsageStatistics.SPO
{
    /// <summary>
    /// Marks this type as the top-level statistics object; its properties, including the nested
    /// counters and system information, are read through their StatisticsValue names.
    /// </summary>
    [StatisticsRoot("DataCollectorCounters", "UsageActivityFrame")]
    public class SPOStatistics
    {
        public SPOStatistics() 
        { 
        }

        [StatisticsValue("ProductId", "UsageActivityFrame")]
        public string ProductId
        {
            get
            {
                // Computed on every read from ProductInfo instead of being stored, so the
                // converter does not set it.
                return ProductInfo.Get().SubProductCode.ToString();
            }
        }

        private string _monitoringPlan;
        /// <summary>
        /// Reported under the name "MonitoringPlan"; the converter fills it from the item's
        /// ContainerId.
        /// </summary>
        [StatisticsValue("MonitoringPlan", "UsageActivityFrame")]
        public string ManagedObject { get => _monitoringPlan; set => _monitoringPlan = value; }

        private string _scopeItem;
        [StatisticsValue("ScopeItem", "UsageActivityFrame")]
        public string ItemId { get => _scopeItem; set => _scopeItem = value; }

        /// <summary>
        /// Starts as an empty instance so a default-constructed object has counters, but the setter
        /// can replace it with any value, including null.
        /// </summary>
        private SPOCounters _spoCounters = new SPOCounters();
        [StatisticsValue("Counters", "UsageActivityFrame")]
        public SPOCounters SPOCounters { get => _spoCounters; set => _spoCounters = value; }

        private SPOSystemInformation _spoSystemInformation = new SPOSystemInformation();
        [StatisticsValue("SystemInformation", "UsageActivityFrame")]
        public SPOSystemInformation SystemInformation { get => _spoSystemInformation; set => _spoSystemInformation = value; }
    }

    public class SPOSystemInformation
    {
        private bool? _appAuthEnabled;
        [StatisticsValue("MFAEnabled", "UsageActivityFrame")]
        public bool? AppAuthEnabled { get => _appAuthEnabled; set => _appAuthEnabled = value; }
    }

    public class SPOCounters
    {
        private int? _auditedFilesSize;
        [StatisticsValue("AuditedFilesSize_mb", "UsageActivityFrame")]
        public int? AuditedFilesSize { get => _auditedFilesSize; set => _auditedFilesSize = value; }

        private int? _totalUserLicenses;
        [StatisticsValue("TotalUserLicensesO365", "UsageActivityFrame")]
        public int? TotalUserLicenses { get => _totalUserLicenses; set => _totalUserLicenses = value; }

        private int? _siteCollectionsCount;
        [StatisticsValue("SiteCollectionsCount", "UsageActivityFrame")]
        public int? SiteCollectionsCount { get => _siteCollectionsCount; set => _siteCollectionsCount = value; }
    }

    public class SPOStatisticsConverter : IConverter<SPOUsageStatistics, SPOStatistics>
    {
        /// <summary>
        /// Builds new nested objects on each call and reads instance.Item, so the source item must
        /// not be null.
        /// </summary>
        public SPOStatistics Convert(SPOUsageStatistics instance)
        {
            return new SPOStatistics
            {
                ItemId = instance.Item.ItemId,
                ManagedObject = instance.Item.ContainerId,
                SPOCounters = new SPOCounters
                {
                    SiteCollectionsCount = instance.SiteCollectionsCount,
                    TotalUserLicenses = instance.TotalUserLicenses,
                    AuditedFilesSize = instance.AuditedFilesSize,
                },
                SystemInformation = new SPOSystemInformation { AppAuthEnabled = instance.AppAuthEnabled },
            };
        }
    }
}
