/*
 * Holds the default container configuration that the provider factory passes to the extractor as
 * its pattern. The static constructor builds the collect, bulk import, deadlock retry, database
 * and timeout settings once, before Pattern is first read. It then combines them into a single
 * ContainerConfiguration, and Pattern returns that same instance on every call.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.Config;

namespace Ellavan.Spa.Sit.Config
{
    static class ContainerConfigurationDefaults
    {
        static readonly ContainerConfiguration m_containerConfiguration;
        static ContainerConfigurationDefaults()
        {
            var collectSettings = new CollectSettings(TimeSpan.FromHours(24), TimeSpan.FromHours(4));
            var aicActivityCollectSettings = new CollectSettings(TimeSpan.FromDays(1), TimeSpan.FromHours(6));
            // All eight arguments are bare numbers passed by position, so their order must match
            // the BulkImportSettings constructor. Swapping two of them still compiles.
            var bulkImportSettings = new BulkImportSettings(104857600,
                                                             5000,
                                                             104857600,
                                                             5000,
                                                             50000,
                                                             50000,
                                                             5000,
                                                             50000);
            // Both retry configurations are identical, each with a count of 5 and an interval of
            // one second.
            var retrySettings = new DeadlockRetrySettings(new DeadlockRetryConfiguration(5, TimeSpan.FromSeconds(1)),
                                                           new DeadlockRetryConfiguration(5, TimeSpan.FromSeconds(1)));
            // 1024 * 1024 * 1024 - 1 is a constant int expression that evaluates to 1073741823.
            // Since 2^30 is below Int32.MaxValue (2147483647), it does not overflow.
            var databaseSettings = new DatabaseSettings(100000, 10, 2,
                                                          1024 * 1024 * 1024 - 1, 600, 86400, TimeSpan.FromDays(1), TimeSpan.FromHours(1),
                                                          bulkImportSettings,
                                                          retrySettings);
            // Ten TimeSpan values are passed by position. Because they share one type, a
            // reordering compiles silently and only shows up as wrong timing.
            var timeouts = new ContainerTimeouts(TimeSpan.FromSeconds(10),
                                                  TimeSpan.FromMinutes(10),
                                                  TimeSpan.FromMinutes(60),
                                                  TimeSpan.FromDays(1),
                                                  TimeSpan.FromMinutes(10),
                                                  TimeSpan.FromMinutes(10),
                                                  TimeSpan.FromDays(1),
                                                  TimeSpan.FromDays(3),
                                                  TimeSpan.FromMinutes(10),
                                                  TimeSpan.FromMinutes(5));
            var aicTimeouts = new AicContainerTimeouts(TimeSpan.FromDays(3),
                                                        TimeSpan.FromMinutes(10),
                                                        TimeSpan.FromMinutes(60),
                                                        TimeSpan.FromDays(1));
            var connectionTestCacheTimeout = TimeSpan.FromSeconds(60);
            // The last argument is an empty HostItemKey to ItemConfiguration dictionary rather
            // than null, so the pattern starts with no per-item entries.
            m_containerConfiguration = new ContainerConfiguration(null,
                null,
                true,
                false,
                false,
                collectSettings,
                aicActivityCollectSettings,
                databaseSettings,
                timeouts,
                null, null,
                aicTimeouts,
                connectionTestCacheTimeout,
                new Dictionary<HostItemKey, ItemConfiguration>());
        }
        public static ContainerConfiguration Pattern
        {
            get { return m_containerConfiguration; }
        }
    }
}
