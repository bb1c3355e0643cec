/*
 * Fills a caller-supplied ReportingSettings object from the config server. It uses a fresh
 * ReportingSettingsLoader for each call.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using System;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class ReportingSettingsUpdater
    {
        protected readonly IConfigServer configServer;
        protected readonly Guid containerGuid;

        public ReportingSettingsUpdater(IConfigServer configServer, Guid containerGuid)
        {
            this.configServer = configServer;
            this.containerGuid = containerGuid;
        }

        public void UpdateSettings(ReportingSettings settings)
        {
            // A new loader per call means the container and common nodes are fetched at most once
            // and shared by the six reads below. A later call sees current config server state.
            ReportingSettingsLoader loader = new ReportingSettingsLoader(configServer, containerGuid);

            settings.Database = loader.Database;
            settings.Enabled = loader.Enabled;
            settings.SqlServerInstance = loader.SqlServerInstance;
            settings.UserName = loader.UserName; 
            settings.Password = loader.Password; 
            settings.WindowsAuthentication = loader.WindowsAuthentication;
        }
    }
}
