/*
 * Maps collected SPAUsageStatistics onto the SPAStatistics payload. ContainerId becomes
 * ManagedObject, and the version is copied into a fresh SPASystemInformation.
 */
using System;
using Ellavan.Spa.Common.Converter;

namespace Ellavan.Spa.Sit.CollectUsageStatistics
{
    public class SPAStatisticsConverter : IConverter<SPAUsageStatistics, SPAStatistics>
    {
        public SPAStatistics Convert(SPAUsageStatistics instance)
        {
            var result = new SPAStatistics
            {
                ItemId = instance.ItemId,
                ManagedObject = instance.ContainerId,
                SystemInformation = new SPASystemInformation
                {
                    SharePointVersion = instance.SharePointVersion
                },
                SPACounters = new SPACounters()
            };

            // Counters are set only when the source has a value and are capped at int.MaxValue.
            // For example, 3,000,000,000 becomes 2,147,483,647 instead of wrapping in the cast.
            if (instance.SiteCollectionsCount != null)
                result.SPACounters.SiteCollectionsCount = instance.SiteCollectionsCount > int.MaxValue
                    ? int.MaxValue
                    : (int)instance.SiteCollectionsCount;

            // StorageUsage goes into AuditedFilesSize with the same cap and no unit change.
            if (instance.StorageUsage != null) {
             result.SPACounters.AuditedFilesSize = instance.StorageUsage > int.MaxValue
                    ? int.MaxValue
                    : (int)instance.StorageUsage;
            }          

            return result;
        }
    }
}
