/*
 * Maps one SPOUsageStatistics record onto the SPOStatistics shape: the item's container id becomes
 * the managed object, and the three counts and the app-auth flag move into newly built nested
 * objects.
 */
using Ellavan.O365.Spa.Core.UsageStatistics;
using Ellavan.Spa.Common.Converter;

namespace Ellavan.O365.Spa.Sit.CollectUsageStatistics
{
    public class SPOStatisticsConverter : IConverter<SPOUsageStatistics, SPOStatistics>
    {
        public SPOStatistics Convert(SPOUsageStatistics instance)
        {
            // Both instance and instance.Item are dereferenced directly, so a null in either one
            // throws here.
            return new SPOStatistics
            {
                ItemId = instance.Item.ItemId,
                ManagedObject = instance.Item.ContainerId,
                SPOCounters = new SPOCounters
                {
                    SiteCollectionsCount = instance.SiteCollectionsCount,
                    TotalUserLicenses = instance.TotalUserLicenses,
                    AuditedFilesSize = instance.AuditedFilesSize
                },
                SystemInformation = new SPOSystemInformation
                {
                    AppAuthEnabled = instance.AppAuthEnabled
                }
            };
        }
    }
}
