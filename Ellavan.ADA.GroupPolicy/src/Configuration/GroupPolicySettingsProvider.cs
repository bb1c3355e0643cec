/*
 * Builds a GroupPolicySettings object by reading each settings section from the configuration
 * server, then copies the result into the legacy task info. The container GUID and scope items
 * GUID passed to the constructor choose which container and scope entries are read. The audited
 * system GUID is the fixed Group Policy value exposed as GroupPolicyAuditedSystemGuid.
 */
namespace Ellavan.ADA.GroupPolicy.Configuration
{
    using System;
    using System.Diagnostics;

    using Ellavan.ADA.Common;
    using Ellavan.AuditCore;
    using Ellavan.AuditCoreHelpers.ConfigServerHelpers;

    public class GroupPolicySettingsProvider
    {
        private readonly Guid _containerGuid;
        private readonly Guid _scopeItemsGuid;

        public GroupPolicySettingsProvider(Guid containerGuid, Guid scopeItemsGuid)
        {
            _containerGuid = containerGuid;
            _scopeItemsGuid = scopeItemsGuid;
        }

        public static readonly Guid GroupPolicyAuditedSystemGuid = GroupPolicySettings.GroupPolicyAuditedSystemGuid;

        public GroupPolicySettings GetConfiguration()
        {
            var activeDirectoryCoreSettings = new GroupPolicySettings();
            // A single config server instance is shared by all the updaters below, and the common
            // settings updater is wrapped in an accumulated updater that fills CommonSettings.
            IConfigServer configServer = ConfigServerFactory.GetInstance();
            var commonSettingsUpdater = new CommonSettingsUpdater(configServer, GroupPolicyAuditedSystemGuid);
            new CommonSettingsUpdaterAccumulated(GroupPolicyAuditedSystemGuid, commonSettingsUpdater).UpdateCommonSettings(activeDirectoryCoreSettings.CommonSettings);
            new AuditSystemCommonSettingsUpdater(configServer, GroupPolicyAuditedSystemGuid, _containerGuid).UpdateAuditSystemCommonSettings(activeDirectoryCoreSettings.AuditSystemSettings);
            new ScopeCommonSettingsUpdater(configServer, _containerGuid, _scopeItemsGuid).UpdateSettings(activeDirectoryCoreSettings.ScopeSettings);
            new ReportingSettingsUpdater(configServer, _containerGuid).UpdateSettings(activeDirectoryCoreSettings.ReportingSettings);
            new StateInTimeSettingsUpdater(configServer, _containerGuid, GroupPolicyAuditedSystemGuid).UpdateSettings(activeDirectoryCoreSettings.StateInTimeSettings);
            // The legacy update must run last because it reads sections filled above, including
            // the scope, reporting, common and state-in-time settings.
            this.UpdateLegacyConfiguration(activeDirectoryCoreSettings);
            return activeDirectoryCoreSettings;
        }
        private void UpdateLegacyConfiguration(GroupPolicySettings gpSettings)
        {
            GpTaskInfoProvider gpConfigurationProvider = new GpTaskInfoProvider();
            gpConfigurationProvider.UpdateLegacyConfiguration(gpSettings);
            // The loaded task info is traced in full through its ToString output.
            Trace.TraceInformation("Loaded TaskInfo:");
            Trace.TraceInformation(gpSettings.TaskInfo.ToString());
        }
    }
}
