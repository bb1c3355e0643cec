/*
 * Names of configuration nodes and attributes, held as compile-time string constants and grouped
 * by settings area: managed objects, audited systems, shared settings, e-mail, audit archive, data
 * collection, reporting, scope items, and licence counting and usage. Root constants name nodes
 * and are joined with a backslash to build a node path, as DefaultAccountSettingsPath does.
 * Attribute constants name the values stored under such a node. Because these are const, their
 * values are copied at compile time into every assembly that uses them, so a change reaches that
 * assembly only after it is rebuilt.
 */
using System;
using System.IO;

namespace Ellavan.O365.Teams.Common.Configuration
{
    public static class ConfigServerConstants
    {
        /// <summary>
        /// Only this root and the two licence roots begin with a backslash; the other roots are
        /// bare names that need a separator put before them when appended to a path.
        /// </summary>
        public const string ConfigurationRoot = "\\EllavanAuditor";
        public const string ManagedObjectsRoot = "ManagedObjects";
        public const string CommonSettingsRoot = "CommonSettings";
        public const string SmtpSettingsRoot = "EmailNotifications";
        public const string AuditArchiveSettingsRoot = "AuditArchive";
        public const string ShortTermArchive = "ShortTermArchive";
        public const string UsageStatistics = "UsageStatisticsSettings";
        public const string UsageStatisticsEnabledAttribute = "Enabled";

        public const string ManagedObjectAttribute = "";
        public const string ManagedObjectNameAttribute = "Name";
        public const string ManagedObjectDescriptionAttribute = "Description";
        public const string ManagedObjectTypeGuidAttribute = "TypeGUID";
        public const string ManagedObjectAccountInfo = "AccountInfo";
        /// <summary>
        /// These managed-object account attributes hold the same strings as UseDefaultAccountAttrb,
        /// UserAttrb and PasswordAttrb below, but they are separate constants, so editing one
        /// leaves the other unchanged.
        /// </summary>
        public const string ManagedObjectUseDefaultAccountAttribute = "DefaultAccount";
        public const string ManagedObjectUserAttribute = "User";
        public const string ManagedObjectPasswordAttribute = "Password";
        public const string ManagedObjectEmails = "Emails";
        public const string ManagedObjectEnableAttribute = "EnableAudit";

        public const string AuditedSystemsRoot = "AuditedSystems";
        public const string AuditedSystemsAutoAuditAttribute = "AutoAudit";
        public const string AuditedSystemRawConfigurationAttribute = "RawConfiguration";
        public const string AuditedSystemEnabledAttribute = "Enabled";
        public const string AuditedSystemAttribute = "ItemsCount";

        public const string AuditedSystemStateInTime = "StateInTimeReporting";
        /// <summary>
        /// Enabled is also the value of UsageStatisticsEnabledAttribute,
        /// AuditedSystemEnabledAttribute and SQLReportingSettingsEnabled, so the string alone does
        /// not say which setting is meant.
        /// </summary>
        public const string AuditedSystemStateInTimeEnabledAttribute = "Enabled";

        public const string SharedSettingsRoot = "SharedSettings";
        public const string SharedSettingsUseAgentsAttribute = "UseAgents";
        public const string SharedSettingsMembershipAttribute = "Membership";
        public const string SharedSettingsLogonAttribute = "Logon";

        public const string SmtpServerAttribute = "SmtpServer";
        public const string SmtpPortAttribute = "PortNumber";
        public const string SmtpFromAddressAttribute = "SenderAddress";
        public const string SmtpUseAuthenticationAttribute = "SmtpAuthentication";
        public const string SmtpUserAttribute = "User";
        public const string SmtpPasswordAttribute = "Password";
        /// <summary>
        /// Ssl and ImplicitSsl are two distinct attribute names, so the two flags are stored
        /// independently of each other.
        /// </summary>
        public const string SmtpUseSslAttribute = "Ssl";
        public const string SmtpUseImplicitSslAttribute = "ImplicitSsl";
        
        public const string AuditArchivePathAttribute = "Path";
        public const string AuditArchiveRetentionAttribute = "RetentionPeriodForAuditedData";
        public const string AuditArchiveSessionRetentionAttribute = "RetentionPeriodForSessions";
        public const string AuditArchiveCustomAccountAttribute = "UseCustomAccount";

        public const string ScheduleSettingsRoot = "DataCollection";
        public const string ScheduleSettingsUsernameAttribute = "Username";
        public const string ScheduleSettingsPasswordAttribute = "Password";

        public const string SQLReportingSettingsRoot = "ReportingSettings";
        public const string SQLReportingSettingsEnabled = "Enabled";
        public const string SQLReportingSettingsDatabase = "Database";
        public const string SQLReportingSettingsSqlServerInstance = "SqlServerInstance";
        public const string SQLReportingSettingsWindowsAuthentication = "WindowsAuthentication";
        public const string SQLReportingSettingsUsername = "UserName";
        public const string SQLReportingSettingsPassword = "Password";
        public const string SQLReportingSettingsReportServerUrl = "ReportServerUrl";
        public const string SQLReportingSettingsReportManagerUrl = "ReportManagerUrl";
        public const string SQLReportingSettingsUseDefault = "UseDefault";

        /// <summary>
        /// This is the same attribute name, Path, as AuditArchivePathAttribute, so the short-term
        /// and audit archive paths are told apart only by the node they are read under.
        /// </summary>
        public const string ShortTermArchivePathAttribute = "Path";

        public const string UseDefaultAccountAttrb = "DefaultAccount";
        public const string PasswordAttrb = "Password";
        public const string UserAttrb = "User";
        public const string AccountInfoSettingsRoot = "AccountInfo";
        /// <summary>
        /// At compile time this becomes \EllavanAuditor\CommonSettings\AccountInfo: the
        /// configuration root, then the common settings node, then the account info node, each
        /// joined with a single backslash.
        /// </summary>
        public const string DefaultAccountSettingsPath = ConfigurationRoot + @"\" + CommonSettingsRoot + @"\" + AccountInfoSettingsRoot;

        public const string SummaryNotificationRoot = "SummaryNotification";
        public const string SummaryNotificationUseAttachmentsAttribute = "AttachDetailsAsCSV";
        public const string SummaryNotificationCompressAttachmentsAttribute = "CompressAttachments";

        // Rollback constants
        public const string MetaInformationPath = @"MetaInformation\Collectors";
        public const string ActivityRecordCount = "ActivityRecordCount";

        /// <summary>
        /// These three are setting names only; the retry count, the delay in milliseconds and the
        /// delay multiplier themselves are not defined in this class.
        /// </summary>
        public const string AuditArchiveCopyRetryCount = "AuditArchive_CopyRetryCount"; 
        public const string AuditArchiveCopyRetryDelayMilliseconds = "AuditArchive_CopyRetryDelayMilliseconds";
        public const string AuditArchiveCopyRetryDelayMultiplier = "AuditArchive_CopyRetryDelayMultiplier";

        public const string MetaDatabaseVersion = "DatabaseVersion";
        public const string ScopeItemType = "office365";
        public const string ScopeItemsRoot = "ScopeItems";
        public const string ScopeItemAuditItemAttribute = "audit_item_value";
        /// <summary>
        /// ScopeItemAccountInfo, ManagedObjectAccountInfo and AccountInfoSettingsRoot all hold
        /// AccountInfo, but scope items use the attribute UserName where managed objects use User.
        /// </summary>
        public const string ScopeItemAccountInfo = "AccountInfo";
        public const string ScopeItemPasswordAttrb = "Password";
        public const string ScopeItemUserNameAttrb = "UserName";
        public const string ScopeItemAppAccountInfo = "AppAccountInfo";
        public const string ScopeItemAppIDAttrb = "AppID";
        public const string ScopeItemAppSecretAttrb = "AppSecret";

        public const string AcActionAttribute = "Action";

        // Constants for license counter
        public const string LicenseCountersRoot = @"\LicenseCounters";
        public const string LicenseCounterType = "LicenseCounter";
        public const string CompanyNameAttr = "CompanyName";
        public const string DataSourceAttr = "DataSource";
        public const string ExpirationDateAttr = "ExpirationDate";
        public const string IsInComplianceAttr = "IsInCompliance";
        public const string LicenseCountAttr = "LicenseCount";
        public const string MaintenanceExpirationDateAttr = "MaintenanceExpirationDate";
        public const string TypeAttr = "Type";
        
        // Constants for license usage
        public const string LicenseUsageRoot = @"\LicenseUsage";
        public const string LicenseCounter = "MSTeams";
        public const string CounterNameAttr = "CounterName";
        public const string CounterNameValue = "Enabled Azure AD users";
        
        /// <summary>
        /// Licence state strings. The expired forms are separate values, so an exact comparison
        /// against Trial or Enterprise does not match TrialExpired or EnterpriseExpired.
        /// </summary>
        public static class LicenseType
        {
            public const string Unavailable = "Unavailable";
            public const string Freeware = "Freeware";
            public const string Trial = "Trial";
            public const string Enterprise = "Enterprise";
            public const string TrialExpired = "TrialExpired";
            public const string EnterpriseExpired = "EnterpriseExpired";
        }
    }
}
