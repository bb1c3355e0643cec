/*
 * Derives a tenant-wide collection configuration from an existing one. The connection, debug,
 * membership and request sections are shared by reference with the source, while the site settings
 * are rebuilt: every site type across the whole tenant, only the given exclusions, no include
 * lists or omitted URLs, and list items off. Row limit, thread count and request modes carry over
 * from the source.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common.Converter;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.Config;

namespace Ellavan.O365.Spa.Sit.Collect.Configuration.AIC
{
    internal class AicConfigurationConverter : IConverter<CollectConfiguration, HashSet<string>, CollectConfiguration>
    {
        public CollectConfiguration Convert(CollectConfiguration sitConfiguration, HashSet<string> exclude)
        {
            // StatisticsConfiguration is not assigned, so the result keeps the empty one created
            // by the CollectConfiguration constructor, not the source's.
            var res = new CollectConfiguration
                      {
                          ConnectInfo = sitConfiguration.ConnectInfo,
                          DebugConfiguration = sitConfiguration.DebugConfiguration,
                          MembershipConfiguration = sitConfiguration.MembershipConfiguration,
                          RequestConfiguration = sitConfiguration.RequestConfiguration,
                          SitConfiguration = new SitConfiguration
                                             {
                                                 AllTenant = true,
                                                 SiteType = ScType.All,
                                                 ExcludeSiteCollections = exclude.ToHashSet(),
                                                 IncludeSiteCollections = new HashSet<string>(),
                                                 IncludeSharingListContentTypes = new HashSet<string>(),
                                                 CollectListItems = false,
                                                 ListItemsRowLimit = sitConfiguration.SitConfiguration.ListItemsRowLimit,
                                                 OmitUrls = new List<string>(),
                                                 ThreadsCount = sitConfiguration.SitConfiguration.ThreadsCount,
                                                 ScRequestModes = sitConfiguration.SitConfiguration.ScRequestModes
                                             }
                      };

            // Changing a shared section on the result also changes it on the source.
            return res;
        }
    }
}
