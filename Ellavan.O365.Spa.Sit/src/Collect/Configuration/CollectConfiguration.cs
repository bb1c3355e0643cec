/*
 * Groups the collection settings into six sections: connection, site scope, requests, membership,
 * debug and statistics. The constructor gives each section an empty instance, and object
 * initializers, as in GetDefault, then replace whichever sections they set. GetDefault builds a
 * fully populated configuration from new objects on each call, so a caller may change it without
 * touching another caller's copy.
 */
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.Config;

namespace Ellavan.O365.Spa.Sit.Collect.Configuration
{
    /// <summary>
    /// Mutable holder with no validation; the AIC converter builds one from another by copying
    /// section references.
    /// </summary>
    public class CollectConfiguration
    {
        private ConnectInfo _connectInfo;
        private SitConfiguration _sitConfiguration;
        private RequestConfiguration _requestConfiguration;
        private MembershipConfiguration _membershipConfiguration;
        private DebugConfiguration _debugConfiguration;
        private StatisticsConfiguration _statisticsConfiguration;

        /// <summary>
        /// Runs before any object initializer, so a section the initializer leaves out stays as
        /// this empty instance rather than null.
        /// </summary>
        public CollectConfiguration()
        {
            ConnectInfo = new ConnectInfo();
            SitConfiguration = new SitConfiguration();
            RequestConfiguration = new RequestConfiguration();
            MembershipConfiguration = new MembershipConfiguration();
            DebugConfiguration = new DebugConfiguration();
            StatisticsConfiguration = new StatisticsConfiguration();
        }

        /// <summary>
        /// Setters take any value, null included, so the constructor's non-null sections hold only
        /// until a caller assigns otherwise.
        /// </summary>
        public ConnectInfo ConnectInfo
        {
            get => _connectInfo;
            set => _connectInfo = value;
        }

        public SitConfiguration SitConfiguration
        {
            get => _sitConfiguration;
            set => _sitConfiguration = value;
        }

        public RequestConfiguration RequestConfiguration
        {
            get => _requestConfiguration;
            set => _requestConfiguration = value;
        }

        public MembershipConfiguration MembershipConfiguration
        {
            get => _membershipConfiguration;
            set => _membershipConfiguration = value;
        }

        public DebugConfiguration DebugConfiguration
        {
            get => _debugConfiguration;
            set => _debugConfiguration = value;
        }

        public StatisticsConfiguration StatisticsConfiguration
        {
            get => _statisticsConfiguration;
            set => _statisticsConfiguration = value;
        }

        /// <summary>
        /// Unlike the tenant-wide copy made by the AIC converter, list items are collected here,
        /// and every collection in the site section is a new, empty, non-null instance.
        /// </summary>
        public static CollectConfiguration GetDefault()
        {
            // Timeouts and delays are written as products, e.g. membership RequestTimeout 5 * 60 *
            // 1000 = 300000 and AzureNetworkErrorDelay likewise 300000, while
            // MinGapBeforeExpiration and SimpleRequestTimeout come to 60000. Requests get
            // RetryCount 3, RetryInterval 100 and RetryFactor 2, with a limit of 10 each for Azure
            // throttling and network error retries. Threads default to 1 in both the site and
            // membership sections, page size and list item row limit to 200, and statistics enable
            // every Teams metric.
            return new CollectConfiguration
                   {
                       ConnectInfo = new ConnectInfo
                                     {
                                         AdminUrl = string.Empty,
                                         AuthMode = AuthMode.Azure
                                     },

                       RequestConfiguration = new RequestConfiguration
                                              {
                                                  RequestTimeout = 180000,
                                                  RequestDelay = 0,
                                                  RetryCount = 3,
                                                  RetryInterval = 100,
                                                  RetryFactor = 2,
                                                  AzureThrottlingErrorRetryMaxCount = 10,
                                                  AzureNetworkErrorRetryMaxCount = 10,
                                                  AzureNetworkErrorDelay = 5 * 60 * 1000
                                              },

                       SitConfiguration = new SitConfiguration
                                          {
                                              ExcludeSiteCollections = new System.Collections.ObjectModel.Collection<string>(),
                                              IncludeSiteCollections = new System.Collections.Generic.HashSet<string>(),
                                              IncludeSharingListContentTypes = new System.Collections.Generic.HashSet<string>(),
                                              AllTenant = true,
                                              CollectListItems = true,
                                              OmitUrls = new System.Collections.ObjectModel.Collection<string>(),
                                              ThreadsCount = 1,
                                              ListItemsRowLimit = 200,
                                              SiteType = ScType.All,
                                              ScRequestModes = new System.Collections.ObjectModel.Collection<ScRequestMode>()
                                          },

                       MembershipConfiguration = new MembershipConfiguration
                                                 {
                                                     PageSize = 200,
                                                     MaxThreads = 1,
                                                     RequestTimeout = 5 * 60 * 1000,
                                                     MinGapBeforeExpiration = 1 * 60 * 1000,
                                                     SimpleRequestTimeout = 1 * 60 * 1000
                                                 },

                       DebugConfiguration = new DebugConfiguration
                                            {
                                                MaxListItems = -1,
                                                TraceListItemsMetrics = false,
                                                MinListItemsStats = -1
                                            },
                       StatisticsConfiguration = new StatisticsConfiguration
                                                 {
                                                     EnabledTeamsMetrics = UsageStatisticsConfiguration.TeamsMetrics.All
                                                 }
                   };
        }
    }
}
