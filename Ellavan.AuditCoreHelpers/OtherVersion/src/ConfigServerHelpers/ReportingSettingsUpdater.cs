/*
 * Copies a container's reporting settings from the configuration server into an existing
 * ReportingSettings object. A new ReportingSettingsLoader is created on each call, so its nodes
 * are retrieved again each time and nothing is kept between calls.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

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

        /// <summary>
        /// Overwrites the six fields of the passed object in place; the object itself must be
        /// non-null.
        /// </summary>
        public void UpdateSettings(ReportingSettings settings)
        {
            var loader = new ReportingSettingsLoader(this.configServer, containerGuid);
            settings.Database = loader.Database;
            settings.Enabled = loader.Enabled;
            settings.SqlServerInstance = loader.SqlServerInstance;
            settings.UserName = loader.UserName;
            settings.Password = loader.Password;
            settings.WindowsAuthentication = loader.WindowsAuthentication;
        }
    }
}
