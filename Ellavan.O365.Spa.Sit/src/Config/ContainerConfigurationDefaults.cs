/*
 * Builds the fallback ContainerConfiguration that ConfigurationProviderFactory passes to the
 * configuration extractor as its container default. It sets the collect schedules, database and
 * bulk import limits, deadlock retry settings, container and AIC timeouts, and a one-minute
 * interval.
 */
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.Config;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Sit.Config
{
    internal static class ContainerConfigurationDefaults
    {
        /// <summary>
        /// Assigned only in the static constructor; readonly stops it from being replaced, but the
        /// one object is shared by every caller of Pattern.
        /// </summary>
        private static readonly ContainerConfiguration s_Pattern;
        /// <summary>
        /// The runtime runs this once, before the first access to Pattern, under its type
        /// initialization rules. The database value marked 1Gb is 1073741823, which is 2^30 − 1,
        /// one below 1 GiB. The two CollectSettings are 24 hours paired with 4 and with 6 hours.
        /// Both deadlock retry configurations use 5 and one second, and TimeSpan.FromSeconds(1 *
        /// 60) is one minute.
        /// </summary>
        static ContainerConfigurationDefaults()
        {
            // The item map starts empty, and the id, name and report settings start null, so
            // they come only from read configuration. (The arguments are given by position: the
            // names this call had belonged to another form of ContainerConfiguration.)
            s_Pattern =
                new ContainerConfiguration
                (
                    null,
                    null,
                    true,
                    false,
                    false,
                    new CollectSettings(TimeSpan.FromHours(24), TimeSpan.FromHours(4)),
                    new CollectSettings(TimeSpan.FromHours(24), TimeSpan.FromHours(6)),
                    new DatabaseSettings(
                        100000,
                        10,
                        2,
                        1073741823, //1Gb
                        600,
                        86400,
                        TimeSpan.FromDays(1),
                        TimeSpan.FromHours(1),
                        new BulkImportSettings(104857600, 5000, 104857600, 5000, 50000, 50000, 5000, 50000),
                        new DeadlockRetrySettings(
                            new DeadlockRetryConfiguration(5, TimeSpan.FromSeconds(1)),
                            new DeadlockRetryConfiguration(5, TimeSpan.FromSeconds(1)))
                    ),
                    new ContainerTimeouts(
                        TimeSpan.FromSeconds(10),
                        TimeSpan.FromMinutes(10),
                        TimeSpan.FromMinutes(60),
                        TimeSpan.FromDays(1),
                        TimeSpan.FromMinutes(10),
                        TimeSpan.FromMinutes(10),
                        TimeSpan.FromDays(1),
                        TimeSpan.FromDays(3),
                        TimeSpan.FromMinutes(10),
                        TimeSpan.FromMinutes(5)),                    
                    null,
                    null,
                    new AicContainerTimeouts(
                        TimeSpan.FromDays(3),
                        TimeSpan.FromMinutes(10),
                        TimeSpan.FromMinutes(60),
                        TimeSpan.FromDays(1)),
                    TimeSpan.FromSeconds(1 * 60),
                    new Dictionary<HostItemKey, ItemConfiguration>()
                );
        }
        public static ContainerConfiguration Pattern => s_Pattern;
    }
}
