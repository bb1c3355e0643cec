/*
 * Sets the short-term archive path in a CommonSettings object for the data source guid given at
 * construction. It asks a registry-based collector paths provider for the path; if building that
 * provider throws, it logs the exception and uses the default paths provider instead.
 */
using System;
using System.Diagnostics;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class CommonSettingsUpdaterByRegistry : ICommonSettingsUpdater
    {
        private readonly Guid dataSource;

        public CommonSettingsUpdaterByRegistry(Guid dataSource)
        {
            this.dataSource = dataSource;
        }

        public void UpdateCommonSettings(CommonSettings settings)
        {
            ICollectorPathsProvider collectorPathsProvider;

            try
            {
                collectorPathsProvider = CollectorPathsProviderBuilder.GetDataSourcePathProvider();
            }
            catch (Exception ex)
            {
                Trace.TraceError("Unable to get registry data source {0}", ex);
                // The exception is not rethrown, so UpdateCommonSettings still assigns a path when
                // only the first builder call fails.
                collectorPathsProvider = CollectorPathsProviderBuilder.GetDataSourceDefaultPathProvider();
            }

            settings.AuditArchive.ShortTermArchivePath = collectorPathsProvider.GetShortTermPath(dataSource);
        }
    }
}
