namespace Ellavan.Spa.Sit.CollectUsageStatistics
{
    // Lost from the decompiled tree; written from its callers (SitesStatisticsDataProcessor,
    // StatisticsCollector): what the usage-statistics collect counts over the audited site
    // collections; a value it could not get stays null.
    internal class SitesStatistics
    {
        public SitesStatistics(long? storageUsageMb, int? sitesCount)
        {
            StorageUsageMb = storageUsageMb;
            SitesCount = sitesCount;
        }

        /// <summary>Megabytes the writable audited site collections store.</summary>
        public long? StorageUsageMb { get; }

        public int? SitesCount { get; }
    }
}
