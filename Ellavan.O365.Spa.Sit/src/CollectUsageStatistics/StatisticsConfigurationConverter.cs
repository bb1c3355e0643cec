/*
 * Builds a configuration that collects across the whole tenant, keeping the connection, debug,
 * membership, request and statistics sections of the input as the same object references. Site
 * collections in the given set are excluded, and the include lists, sharing content types, omitted
 * URLs and request modes are all emptied. Only list item collection, its row limit and the thread
 * count are carried over from the input's site settings.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Spa.Sit.Collect.Configuration;
using Ellavan.Spa.Common.Converter;

namespace Ellavan.O365.Spa.Sit.CollectUsageStatistics
{
    internal class StatisticsConfigurationConverter : IConverter<CollectConfiguration, HashSet<string>, CollectConfiguration>
    {
        public CollectConfiguration Convert(CollectConfiguration configuration, HashSet<string> excludedSiteCollection)
        {
            return new CollectConfiguration
            {
                ConnectInfo = configuration.ConnectInfo,
                DebugConfiguration = configuration.DebugConfiguration,
                MembershipConfiguration = configuration.MembershipConfiguration,
                RequestConfiguration = configuration.RequestConfiguration,
                StatisticsConfiguration = configuration.StatisticsConfiguration,
                SitConfiguration = new SitConfiguration
                {
                    AllTenant = true,
                    SiteType = ScType.All,
                    ExcludeSiteCollections = excludedSiteCollection.ToHashSet(),
                    IncludeSiteCollections = new HashSet<string>(),
                    IncludeSharingListContentTypes = new HashSet<string>(),
                    CollectListItems = configuration.SitConfiguration.CollectListItems,
                    ListItemsRowLimit = configuration.SitConfiguration.ListItemsRowLimit,
                    OmitUrls = new List<string>(),
                    ThreadsCount = configuration.SitConfiguration.ThreadsCount,
                    ScRequestModes = new List<Ellavan.Spa.Common.Core.Configurations.ScRequestMode>(),
                },
            };
        }
    }
}
