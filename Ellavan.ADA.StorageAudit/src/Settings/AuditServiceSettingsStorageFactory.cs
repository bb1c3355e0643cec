/*
 * Builds the settings storage for the settings directory of the common repository under the
 * short-term archive path. It reads common settings from the configuration server for one fixed
 * audited-system GUID, applies them through the accumulated updater to a fresh CommonSettings, and
 * then builds the repository from AuditArchive.ShortTermArchivePath.
 */
using System;
using Ellavan.ADA.Common.Repository;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;

namespace Ellavan.ADA.StorageAudit.Settings
{
    public class AuditServiceSettingsStorageFactory
    {
        public static Guid ActiveDirectoryAuditedSystemGuid
        {
            // Each read builds a new Guid from the same fixed string, so every call returns an
            // equal value.
            get { return new Guid("A39FC59A-AC5C-4D29-94F6-7246BE35D1B1"); }
        }

        public static AuditServiceSettingsStorage GetStorage()
        {
            var cs = ConfigServerFactory.GetInstance();
            var commonSettings = new CommonSettings();
            var commonSettingsUpdater = new CommonSettingsUpdater(cs,
                ActiveDirectoryAuditedSystemGuid);
            var updaterProccess =
                new CommonSettingsUpdaterAccumulated(ActiveDirectoryAuditedSystemGuid, commonSettingsUpdater);
            updaterProccess.UpdateCommonSettings(commonSettings);

            var commonRepository = RepositoryFactory.CreateCommonRepository(RepositoryHelper.ConstructStaPath(commonSettings.AuditArchive.ShortTermArchivePath));

            return new AuditServiceSettingsStorage(commonRepository.SettingsDirectory);
        }
    }
}
