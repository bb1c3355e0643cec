/*
 * Wraps another ICommonSettingsUpdater. It runs the wrapped updater, then sets
 * AuditArchive.ShortTermArchivePath from a collector paths provider for the stored data-source
 * GUID. If building the provider throws, the error is traced and the default provider is used, the
 * same fallback CollectorPathsProviderHelper.ExecuteAction applies.
 */
using System;
using System.Diagnostics;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class CommonSettingsUpdaterAccumulated : ICommonSettingsUpdater
    {
        #region Constructors

        public CommonSettingsUpdaterAccumulated(Guid dataSource, ICommonSettingsUpdater updater)
        {
            _updater = updater;
            _dataSource = dataSource;
        }

        #endregion
        #region ICommonSettingsUpdater Members

        public void UpdateCommonSettings(CommonSettings settings)
        {
            // Must run before the path is set below, because CommonSettingsUpdater writes null
            // into ShortTermArchivePath.
            _updater.UpdateCommonSettings(settings);
            ICollectorPathsProvider dirHelper;
            try
            {
                ICollectorPathsProvider provider = CollectorPathsProviderBuilder.GetDataSourcePathProvider();
                dirHelper = provider;
            }
            catch (Exception ex)
            {
                Trace.TraceError("GetOrAddDataCollectionCommandNodePath failed with error: {0}", ex);
                dirHelper = CollectorPathsProviderBuilder.GetDataSourceDefaultPathProvider();
            }
            // Exceptions from GetShortTermPath are not caught here and reach the caller.
            settings.AuditArchive.ShortTermArchivePath = dirHelper.GetShortTermPath(_dataSource);
        }

        #endregion
        #region Fields

        private readonly ICommonSettingsUpdater _updater;

        private readonly Guid _dataSource;

        #endregion
    }
}
