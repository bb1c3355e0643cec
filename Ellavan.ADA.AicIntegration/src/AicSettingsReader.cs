/*
 * Gathers Aic integration settings from the configuration server through three independent entry
 * points. Connection settings start from the shared reporting settings, and their database name is
 * then replaced with the DBName attribute of the managed objects node. The per-plan switch is read
 * from the audited system node selected by the plan and the fixed system type ID. Integration
 * settings are loaded from the settings directory of a repository whose path comes from the
 * short-term archive path in the common settings. Each call fetches
 * ConfigServerFactory.GetInstance() again, and no state is kept between calls.
 */
namespace Ellavan.ADA.AicIntegration
{
    using System;
    using Ellavan.AuditCore;
    using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
    using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

    public class AicSettingsReader : IAicSettingsReader
    {
        private static readonly Guid SystemTypeId = new Guid("a071af15-a826-44b6-bf31-fb14ec05b67e");

        public AicConnectionSettings ReadConnectionSettings()
        {
            var settings = new AicConnectionSettings();
            var settingsUpdater = new CommonReportingSettingUpdater(ConfigServerFactory.GetInstance());
            var addition = new ReportingSettings();
            // Reporting settings are filled from the config server first, so the Database
            // assignment below overrides whatever value they supplied.
            settingsUpdater.UpdateSettings(settings.ReportingSettings);

            // GetDatabaseName yields an empty string when DBName is absent, and that empty string
            // still replaces the database value.
            settings.ReportingSettings.Database = GetDatabaseName();
            return settings;
        }

        public bool IsPlanIntegrationEnabled(Guid monitoringPlan)
        {
            return IsIntegrationEnabled(monitoringPlan);
        }

        public AicIntegrationSettings ReadSettings()
        {
            var settingsManager = new AicIntegrationSettingsManager(this.GetAicIntegrationSettingFolder());
            AicIntegrationSettings settings;
            // Load fills settings through its out parameter, and the result is returned without
            // any null check.
            settingsManager.Load(out settings);

            return settings;
        }

        private bool IsIntegrationEnabled(Guid monitoringPlan)
        {
            var adSystemNode = EllavanAuditorNodesProvider.GetAuditedSystemNode(ConfigServerFactory.GetInstance(), monitoringPlan, SystemTypeId);

            // A missing AicIntegrationEnabled attribute reads as false, so plans without it are
            // reported as not enabled.
            var isIntegrationEnabled = adSystemNode.GetAttributeBool(LegacyConfigEntryNames.AicIntegrationEnabled, false);

            return isIntegrationEnabled;
        }

        private string GetDatabaseName()
        {
            var configServer = ConfigServerFactory.GetInstance();
            var managedObject = configServer.RetrieveByPath(ConfigServerNames.ManagedObjectsPath);
            var dbName = managedObject.GetAttributeString(LegacyConfigEntryNames.DBName, string.Empty);

            return dbName;
        }

        private string GetAicIntegrationSettingFolder()
        {
            var systemTypeId = new Guid("a071af15-a826-44b6-bf31-fb14ec05b67e");
            var commonSettingsUpdater = new CommonSettingsUpdater(ConfigServerFactory.GetInstance(), systemTypeId);
            var commonSettings = new CommonSettings();
            // The same CommonSettings object passes first through the plain updater and then
            // through the accumulated updater that wraps it; the archive path used below is read
            // from the result of both passes.
            commonSettingsUpdater.UpdateCommonSettings(commonSettings);
            var commonSettingsUpdaterAccumulated = new CommonSettingsUpdaterAccumulated(systemTypeId, commonSettingsUpdater);
            commonSettingsUpdaterAccumulated.UpdateCommonSettings(commonSettings);

            var commonRepository = Common.Repository.RepositoryFactory.CreateCommonRepository(Common.Repository.RepositoryHelper.ConstructStaPath(commonSettings.AuditArchive.ShortTermArchivePath));

            return commonRepository.SettingsDirectory;
        }
    }
}
