/*
 * Copies the common reporting database settings into a reporting settings object, reading each
 * value through a loader built on the injected configuration server.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class CommonReportingSettingUpdater
    {
        protected readonly IConfigServer configServer;

        public CommonReportingSettingUpdater(IConfigServer configServer)
        {
            this.configServer = configServer;
        }

        public void UpdateSettings(ReportingSettings settings)
        {

            // The loader is new on each call; it fetches the reporting node once and reuses it for
            // all six reads below.
            var commonReportingSettingsLoader = new CommonReportingSettingsLoader(configServer);

            settings.Database = commonReportingSettingsLoader.Database;
            settings.Enabled = commonReportingSettingsLoader.Enabled;
            settings.SqlServerInstance = commonReportingSettingsLoader.SqlServerInstance;
            settings.UserName = commonReportingSettingsLoader.UserName;
            settings.Password = commonReportingSettingsLoader.Password;
            settings.WindowsAuthentication = commonReportingSettingsLoader.WindowsAuthentication;
        }
    }
}
