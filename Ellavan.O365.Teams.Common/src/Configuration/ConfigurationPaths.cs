// Node paths and attribute names that ConfigurationManager and the model readers use, missing from
// the tree and written from their callers. The collectors' meta information node and its attribute
// names are the ones ConfigServerConstants holds (the same node 141/142 read for SharePoint Online);
// the monitoring plans stand under \MonitoringPlans\<plan id> as in 077's ConfigStorePaths.
namespace Ellavan.O365.Teams.Common.Configuration
{
    public static class ConfigurationPaths
    {
        /// <summary>The plan id is appended to this path.</summary>
        public const string MonitoringPlans = "\\MonitoringPlans\\";
        /// <summary>Child path of a plan node.</summary>
        public const string Options = "Options";
        /// <summary>The common report settings, read as a plan's ReportDispatcherSettings is.</summary>
        public const string ReportSettings = "\\Settings\\ReportDispatcherSettings";
        /// <summary>\EllavanAuditor\MetaInformation\Collectors: activity record count and archive retry settings.</summary>
        public const string IntegrationParameters = ConfigServerConstants.ConfigurationRoot + "\\" + ConfigServerConstants.MetaInformationPath;
        /// <summary>The Teams collector's own reporting meta settings (database version).</summary>
        public const string MetaSettings = IntegrationParameters + "\\" + Constants.CollectorID + "\\" + ConfigServerConstants.SQLReportingSettingsRoot;
    }

    public static class ConfigurationFields
    {
        public const string AccountUserName = ConfigServerConstants.ScopeItemUserNameAttrb;
        public const string AccountPassword = ConfigServerConstants.ScopeItemPasswordAttrb;
        public const string AccountAppID = ConfigServerConstants.ScopeItemAppIDAttrb;
        public const string AccountAppSecret = ConfigServerConstants.ScopeItemAppSecretAttrb;

        public const string MaxActivityCount = ConfigServerConstants.ActivityRecordCount;
        public const string CollectionRetryCount = ConfigServerConstants.AuditArchiveCopyRetryCount;
        public const string CollectionRetryDelayMiliseconds = ConfigServerConstants.AuditArchiveCopyRetryDelayMilliseconds;
        public const string CollectionRetryDelayMultiplierMiliseconds = ConfigServerConstants.AuditArchiveCopyRetryDelayMultiplier;

        public const string DatabaseVersion = ConfigServerConstants.MetaDatabaseVersion;

        /// <summary>Attributes of a summary e-mail recipient node.</summary>
        public const string IsEnabled = "IsEnabled";
        public const string Address = "Address";
    }
}
