/*
 * Holds the attribute names, node names and path strings used to address the configuration store.
 * Composed paths use a backslash Splitter and start with \System. Several are composite-format
 * templates whose {0}, {1} and {2} slots sit at the container, audited-system and scope-item
 * levels. Many names share a value; for example, seven fields all equal "Enabled". Static readonly
 * fields are initialized in the order written, so a composed path must stay below every field it
 * is built from.
 */
namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    /// <summary>
    /// Provides the constants used for building the nodes paths and getting the atributes names.
    /// </summary>
    public class ConfigServerNames
    {
        #region Constants and Fields

        /// <summary>
        /// const values are compile-time constants copied into each referencing assembly when it is
        /// built, unlike the static readonly fields further down.
        /// </summary>
        public const string ReportingSettingsDatabase = "Database";

        public const string ReportingSettingsEnabled = "Enabled";

        public const string ReportingSettingsSqlServerInstance = "SqlServerInstance";

        public const string ReportingSettingsPassword = "Password";

        public const string ReportingSettingsUserName = "UserName";

        public const string ReportingSettingsWindowsAuthentication = "WindowsAuthentication";

        public const string UseDefault = "UseDefault";

        public const string StateInTimeEnabled = "Enabled";

        public const string StateInTimeIncrementalUpdate = "IncrementalUpdate";

        public const string StateInTimeImportDays = "ImportDays";

        public const string StateInTimeEffectivePermissions = "EffectivePermissions";

        /// <summary>
        /// Must stay above every field that uses it. A field declared earlier would see the default
        /// '\0' in place of the backslash.
        /// </summary>
        public static readonly char Splitter = '\\';

        /// <summary>
        /// Concat boxes the char, giving "\System", the root of every composed path below.
        /// </summary>
        public static readonly string ConfigurationRootName = string.Concat(Splitter, "System");

        public static readonly string ManagedObjectsRootName = "ManagedObjects";

        public static readonly string AuditedSystemsRootName = "AuditedSystems";

        public static readonly string CommonSettingsRootName = "Common";

        public static readonly string ScopeItemsNodeName = "ScopeItems";


        public static readonly string SummaryNotificationNodeName = "SummaryNotification";

        public static readonly string AuditedSystemEnabledAttribute = "Enabled";

        public static readonly string ScopeItemName = "ScopeItem";

        public static readonly string ScopeItemsAccountInfoNode = "AccountInfo";

        public static readonly string ContainerName = "Container";

        /// <summary>
        /// Read on the container node by AuditSystemLoader.Enabled, where it is combined with the
        /// audited system's own Enabled attribute.
        /// </summary>
        public static readonly string ContainerEnabled = "Enabled";

        public static readonly string ContainerAccountInfoNode = "AccountInfo";

        public static readonly string ContainerAttachDetailsAsCSV = "AttachDetailsAsCSV";

        public static readonly string ContainerCompressAttachments = "CompressAttachments";

        public static readonly string ContainerReportingSettings = "ReportingSettings";

        public static readonly string StateInTimeReporting = "StateInTimeReporting";

        public static readonly string ManagedObjectAccountInfoNode = "AccountInfo";

        public static readonly string ManagedObjectUseDefaultAccountAttribute = "UseDefaultAccount";

        public static readonly string AccountInfoRootName = "AccountInfo";

        public static readonly string AccountInfoUsernameAttribute = "UserName";

        public static readonly string AccountInfoPasswordAttribute = "Password";

        /// <summary>
        /// The Splitter is inserted once: "\System" + "\" + "ManagedObjects" gives
        /// "\System\ManagedObjects".
        /// </summary>
        public static readonly string ManagedObjectsPath = string.Format(@"{0}{1}{2}",
                                 ConfigurationRootName,
                                 Splitter,
                                 ManagedObjectsRootName
                                 );

        /// <summary>
        /// {1} appears twice, giving "\System\Common\AccountInfo". This is a different location
        /// from the \System\Settings\Common paths further down.
        /// </summary>
        public static readonly string CommonAccountInfoPath = string.Format(@"{0}{1}{2}{1}{3}",
                                                          ConfigurationRootName, 
                                                          Splitter,
                                                          CommonSettingsRootName,
                                                          AccountInfoRootName);

        /// <summary>
        /// Gives "\System\ManagedObjects\{0}". The {0} is a format slot, not text, so it must be
        /// filled before the string names a real node.
        /// </summary>
        public static readonly string ContainerConstrustedPath = string.Concat(ManagedObjectsPath, Splitter, "{0}");

        /// <summary>
        /// Gives "\System\ManagedObjects\{0}\SummaryNotification".
        /// </summary>
        public static readonly string SummaryNotificationConstrustedPath = string.Concat(ContainerConstrustedPath, Splitter, SummaryNotificationNodeName);

        public static readonly string ContainerReportingSettingsConstrustedPath = string.Concat(ContainerConstrustedPath, Splitter, ContainerReportingSettings);

        /// <summary>
        /// Gives "\System\ManagedObjects\{0}\AuditedSystems\{1}", so filling it needs two
        /// arguments.
        /// </summary>
        public static readonly string AuditedSystemConstrustedPath = string.Concat(
               ContainerConstrustedPath, Splitter, AuditedSystemsRootName,
               Splitter, "{1}");

        /// <summary>
        /// Gives "\System\ManagedObjects\{0}\AuditedSystems\{1}\ScopeItems\{2}". Formatting it with
        /// only two arguments throws FormatException.
        /// </summary>
        public static readonly string ScopeItemConstrustedPath = string.Concat(AuditedSystemConstrustedPath, Splitter, ScopeItemsNodeName, Splitter, "{2}");

        /// <summary>
        /// Gives "\System\ManagedObjects\{0}\AuditedSystems\{1}\StateInTimeReporting".
        /// </summary>
        public static readonly string StateInTimeReportingConstructedPath = string.Concat(AuditedSystemConstrustedPath, Splitter, StateInTimeReporting);

        public static readonly string Password = "Password";

        public static readonly string UserName = "UserName";

        /// <summary>
        /// AuditSystemLoader reads this attribute on the audited-system node and on its Agents,
        /// Membership and Logon children.
        /// </summary>
        public static readonly string Enabled = "Enabled";

        public static readonly string AutoAudit = "AutoAudit";

        /// <summary>
        /// The stored attribute name differs from the field name; AuditSystemLoader reads it with
        /// false as the fallback.
        /// </summary>
        public static readonly string ScomIntegration = "IntegrateWithSCOM";

        public static readonly string EmailsNode = "Emails";

        /// <summary>
        /// Agents, Membership and Logon name child nodes whose Enabled attribute AuditSystemLoader
        /// reads. Only for Agents does it fall back to the container's child of the same name.
        /// </summary>
        public static readonly string AgentsNode = "Agents";

        public static readonly string MembershipNode = "Membership";

        public static readonly string LogonNode = "Logon";

        public static readonly string SmtpServer = "SmtpServer";

        public static readonly string PortNumber = "PortNumber";

        public static readonly string SenderAddress = "SenderAddress";

        public static readonly string SmtpAuthentication = "SmtpAuthentication";

        public static readonly string Ssl = "Ssl";

        public static readonly string ImplicitSsl = "ImplicitSsl";

        public static readonly string MailRecipientNameAttribute = "MailRecipientName";

        public static readonly string MailRecipientEnableAttribute = "Enabled";

        /// <summary>
        /// The value stored under this name may hold environment variables, which
        /// CommonSettingsUpdater expands.
        /// </summary>
        public static readonly string AuditArchivePath = "Path";
        
        /// <summary>
        /// AuditArchiveConfigurationLoader reads these two with fallbacks of 24 and 60.
        /// </summary>
        public static readonly string RetentionPeriodForAuditedData = "RetentionPeriodForAuditedData";

        public static readonly string RetentionPeriodForSessions = "RetentionPeriodForSessions";

        public static readonly string AuditArchiveUseCustomAccount = "UseCustomAccount";
        
        /// <summary>
        /// Equals AuditArchivePath, "Path". It must stay below that field, or it would be
        /// initialized to null.
        /// </summary>
        public static readonly string ShortTermArchivePath = AuditArchivePath;

        public static readonly string ManagedObjectsDataCollectionCommandNodePath = "\\ManagedObjects\\DataCollectors\\DataCollectionCommand";

        public static readonly string ManagedObjectsDataCollectionCommandNodeType = "DataCollectionCommand";

        public static readonly string CommandAttribute = "Command";

        /// <summary>
        /// CommonSettingsUpdater copies this attribute's value into MetaSettings.ProductId.
        /// </summary>
        public static readonly string DatabaseCollectorCode = "DatabaseCollectorCode";

        public static readonly string DatabaseVersion = "DatabaseVersion";

        public static readonly string ActivityRecordsUploadBatchSize = "ActivityRecordsUploadBatchSize";

        public static readonly string AuditCoreCopyRetryCount = "AuditCoreCopyRetryCount";

        public static readonly string AuditCoreCopyRetryDelayMilliseconds = "AuditCoreCopyRetryDelayMilliseconds";

        public static readonly string AuditCoreCopyRetryDelayMultiplier = "AuditCoreCopyRetryDelayMultiplier";

        public static readonly string MetaInformationCollectorsPath = "\\System\\MetaInformation\\Collectors";

        /// <summary>
        /// Gives "\System\MetaInformation\Collectors\{0}\ReportingSettings", with one format slot.
        /// </summary>
        public static readonly string MetaInformationReportingSettingsPathFormat = 
            string.Concat(MetaInformationCollectorsPath, "\\{0}\\ReportingSettings");

        public static readonly string ProductLicenseStateRiskAssessmentPath = "System\\ProductLicenseState\\RiskAssessment";

        public static readonly string RiskAssessmentEnabled = "Enabled";

        public static readonly string CommonEmailNotificationsPath = @"\System\Settings\Common\EmailNotifications";

        public static readonly string CommonReportingSettingsPath = @"\System\Settings\Common\ReportingSettings";

        /// <summary>
        /// AuditArchiveConfigurationLoader fetches this node for the archive path, retention
        /// periods and custom-account flag.
        /// </summary>
        public static readonly string CommonAuditArchivePath = @"\System\Settings\Common\AuditArchive";

        public static readonly string CollectorsSettingsPath = "System/Settings/Collectors";

        /// <summary>
        /// AuditArchiveConfigurationLoader fetches this node for Account and Password, using the
        /// ActiveStorageAccount and ActiveStoragePassword names below.
        /// </summary>
        public static readonly string CommonLongTermArchivePath = @"\System\Settings\Common\LongTermArchive";

        public static readonly string ActiveStorageAccount = "Account";

        public static readonly string ActiveStoragePassword = "Password";

        public static readonly string AuditSystemNodeType = "AuditedSystem";

        public static readonly string ManagedObjectNodeType = "ManagedObject";
        #endregion
    }
}
