/*
 * Holds the node and attribute names of the configuration server tree, and the paths built from
 * them. The loaders and EllavanAuditorNodesProvider pass these to RetrieveByPath, CheckChildByName
 * and the attribute getters. Path segments are joined with Splitter. Path templates carry
 * string.Format placeholders: {0} for the container guid, {1} for the audited system and {2} for
 * the scope item. Several constants hold the same text under different names, so one attribute can
 * be reached through any of its aliases. Paths are static readonly fields computed from earlier
 * fields at type initialization, so their declaration order matters.
 */
using System;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class ConfigServerNames
    {
        /// <summary>
        /// Attribute names of a ReportingSettings node. The aliases in the last region resolve to
        /// these same values, so changing one here changes what every alias reads.
        /// </summary>
        public const string ReportingSettingsDatabase = "Database";
        public const string ReportingSettingsEnabled = "Enabled";
        public const string ReportingSettingsSqlServerInstance = "SqlServerInstance";
        public const string ReportingSettingsPassword = "Password";
        public const string ReportingSettingsUserName = "UserName";
        public const string ReportingSettingsWindowsAuthentication = "WindowsAuthentication";

        /// <summary>
        /// Also exposed as ManagedObjectUseDefaultAccountAttribute. EffectiveAccountInfoLoader
        /// reads it on a scope item's AccountInfo node to decide whether to pass over that node's
        /// credentials.
        /// </summary>
        public const string UseDefault = "UseDefault";

        /// <summary>
        /// Same text as ReportingSettingsEnabled, UsageStatisticsSettingsEnabled and the static
        /// Enabled field; the names only tell which node the attribute is read from.
        /// </summary>
        public const string StateInTimeEnabled = "Enabled";

        public const string StateInTimeIncrementalUpdate = "IncrementalUpdate";
        public const string StateInTimeImportDays = "ImportDays";
        public const string StateInTimeEffectivePermissions = "EffectivePermissions";

        public const string UsageStatisticsSettingsEnabled = "Enabled";

        /// <summary>
        /// The non-owner mailbox access (NOMBA) node under the Exchange audited system, as the NOMBA
        /// worker (099 NombaConfigServerNames) reads it; 015's NombaSettingsApplier reads the same names.
        /// </summary>
        public const string NombaNodeName = "NOMBA";
        /// <summary>
        /// The NOMBA switch and the owners-notification switch both use the text Enable, not
        /// Enabled, unlike most on/off attributes here.
        /// </summary>
        public const string NombaEnable = "Enable";
        public const string MailboxOwnersNotificationNodeName = "MailboxOwnersNotification";
        public const string MailboxOwnersNotificationEnabled = "Enable";
        public const string NotifyOnlySelectedMailboxOwners = "NotifyOnlySelectedMailboxOwners";
        public const string NombaNotifyEmailsOnlyNodeName = "SelectedMailboxOwners";

        #region static fields

        /// <summary>
        /// Static fields are initialized in declaration order, so every composite path below must
        /// come after the fields it uses. If a path were moved above one of them, that part would
        /// still be null, and both concatenation and string.Format would drop it without error.
        /// </summary>
        public static readonly char Splitter = '\\';
        /// <summary>
        /// Begins with Splitter, giving \Configuration, so paths built on it start with a
        /// backslash.
        /// </summary>
        public static readonly string ConfigurationRootName = Splitter + "Configuration";
        public static readonly string ManagedObjectsRootName = "ManagedObjects";
        public static readonly string AuditedSystemsRootName = "AuditedSystems";
        public static readonly string CommonSettingsRootName = "CommonSettings";
        public static readonly string ScopeItemsNodeName = "ScopeItems";
        public static readonly string SummaryNotificationNodeName = "SummaryNotification";
        public static readonly string DataClassificationRootName = "DataClassification";
        public static readonly string DataClassificationSettingsRootName = "DataClassificationSettings";
        public static readonly string AuditedSystemEnabledAttribute = "Enabled";

        /// <summary>
        /// Lowercase attribute names on scope item nodes; lookups must pass these exact strings.
        /// </summary>
        public static readonly string ScopeItemCredentialsType = "type";
        public static readonly string ScopeItemName = "name";

        public static readonly string ScopeItemsAccountInfoNode = "AccountInfo";
        public static readonly string ScopeItemsAppAccountInfoNode = "ApplicationAccountInfo";
        public static readonly string ContainerName = "name";
        /// <summary>
        /// Lowercase enable, which differs from both AuditedSystemEnabledAttribute and Enabled.
        /// </summary>
        public static readonly string ContainerEnabled = "enable";
        public static readonly string ContainerAccountInfoNode = "AccountInfo";
        public static readonly string ContainerAttachDetailsAsCSV = "AttachDetailsAsCSV";
        public static readonly string ContainerCompressAttachments = "CompressAttachments";
        public static readonly string ContainerReportingSettings = "ReportingSettings";

        public static readonly string StateInTimeReporting = "StateInTimeReporting";

        public static readonly string SigningAndSealing = "SigningAndSealing";

        public static readonly string ManagedObjectAccountInfoNode = "AccountInfo";
        public static readonly string ManagedObjectUseDefaultAccountAttribute = UseDefault;

        public static readonly string AccountInfoRootName = "AccountInfo";
        public static readonly string AccountInfoUsernameAttribute = "UserName";
        public static readonly string AccountInfoPasswordAttribute = "Password";

        /// <summary>
        /// Yields \Configuration\ManagedObjects. ConfigurationRootName already carries the leading
        /// Splitter, so only one more is inserted before ManagedObjects.
        /// </summary>
        public static readonly string ManagedObjectsPath = string.Format("{0}{1}{2}",
            ConfigurationRootName,
            Splitter,
            ManagedObjectsRootName);

        /// <summary>
        /// Arguments are picked by index: {1} is ConfigurationRootName and {0} is Splitter, giving
        /// \Configuration\CommonSettings\AccountInfo. The result has no placeholder, so formatting
        /// it again with a guid returns it unchanged.
        /// </summary>
        public static readonly string CommonAccountInfoPath = string.Format(
            "{1}{0}{2}{0}{3}", Splitter,
            ConfigurationRootName,
            CommonSettingsRootName,
            AccountInfoRootName);

        /// <summary>
        /// Template for one container: \Configuration\ManagedObjects\ChildByGuidId('{0}'), with {0}
        /// later filled by the container guid. The braces survive here because concatenation does
        /// not interpret them.
        /// </summary>
        public static readonly string ContainerConstrustedPath = ManagedObjectsPath + Splitter + "ChildByGuidId('{0}')";

        public static readonly string SummaryNotificationConstrustedPath =
            ContainerConstrustedPath + Splitter + SummaryNotificationNodeName;

        public static readonly string ContainerReportingSettingsConstrustedPath = ContainerConstrustedPath + Splitter +
                                                                                  ContainerReportingSettings;

        public static readonly string AuditedSystemsConstrustedPath = ContainerConstrustedPath + Splitter +
                                                                      AuditedSystemsRootName;

        /// <summary>
        /// Appends \AuditedSystems\ChildByGuidId('{1}') to the container template, so formatting
        /// needs two arguments: the container, then the audited system.
        /// </summary>
        public static readonly string AuditedSystemConstrustedPath = ContainerConstrustedPath + Splitter +
                                                                     AuditedSystemsRootName + Splitter + "ChildByGuidId('{1}')";

        /// <summary>
        /// Needs three arguments in order: container, audited system and scope item guid. It ends
        /// in \AuditedSystems\ChildByGuidId('{1}')\ScopeItems\ChildByGuidId('{2}').
        /// </summary>
        public static readonly string ScopeItemConstrustedPath = AuditedSystemConstrustedPath + Splitter +
                                                                 ScopeItemsNodeName + Splitter + "ChildByGuidId('{2}')";

        /// <summary>
        /// Formatted with the container and audited system guids; it ends in \StateInTimeReporting
        /// under the audited system node.
        /// </summary>
        public static readonly string StateInTimeReportingConstructedPath = AuditedSystemConstrustedPath + Splitter +
                                                                            StateInTimeReporting;

        /// <summary>
        /// Yields \DataClassification\DataClassificationSettings, a path that does not pass through
        /// the Configuration root.
        /// </summary>
        public static readonly string DataClassificationSettingsPath = string.Format("{0}{1}{0}{2}",
            Splitter,
            DataClassificationRootName,
            DataClassificationSettingsRootName);

        #endregion

        #region properties

        /// <summary>
        /// Plain attribute names shared across node kinds; EmailNotificationsLoader and
        /// EffectiveAccountInfoLoader read credentials through these two.
        /// </summary>
        public static readonly string Password = "Password";
        public static readonly string UserName = "UserName";

        public static readonly string Enabled = "Enabled";

        public static readonly string AutoAudit = "AutoAudit";

        public static readonly string ScomIntegration = "ScomIntegration";

        public static readonly string ApplicationId = "applicationId";

        public static readonly string Tenant = "tenant";

        public static readonly string AppId = "appId";

        public static readonly string AppSecret = "appSecret";
        // MailSettings
        public static readonly string EmailsNode = "Emails";
        public static readonly string AgentsNode = "Agents";
        public static readonly string MembershipNode = "Membership";
        public static readonly string LogonNode = "Logon";

        public static readonly string SmtpServer = "SmtpServer";
        public static readonly string PortNumber = "Port";
        public static readonly string SenderAddress = "SenderAddress";
        public static readonly string SmtpAuthentication = "SmtpAuthentication";
        public static readonly string Ssl = "Ssl";
        public static readonly string ImplicitSsl = "ImplicitSsl";

        /// <summary>
        /// Attributes on each child of an Emails node, holding the address and whether it is
        /// checked; ContainerConfigurationLoader.ConvertTo reads both.
        /// </summary>
        public static readonly string MailRecipientNameAttribute = "recipient";
        public static readonly string MailRecipientEnableAttribute = Enabled;
        // Archive settings
        public static readonly string AuditArchivePath = "AuditArchivePath";

        public static readonly string RetentionPeriodForAuditedData = "RetentionPeriodForAuditedData";

        public static readonly string RetentionPeriodForSessions = "RetentionPeriodForSessions";
        public static readonly string AuditArchiveUseCustomAccount = "AuditArchiveUseCustomAccount";

        /// <summary>
        /// Alias of AuditArchivePath: the short-term archive path is stored under the
        /// AuditArchivePath attribute name.
        /// </summary>
        public static readonly string ShortTermArchivePath = AuditArchivePath;

        public static readonly string ManagedObjectsDataCollectionCommandNodePath = "DataCollectionCommands";
        public static readonly string ManagedObjectsDataCollectionCommandNodeType = "DataCollectionCommand";
        public static readonly string CommandAttribute = "Command";

        public static readonly string DatabaseCollectorCode = "DatabaseCollectorCode";
        public static readonly string DatabaseVersion = "DatabaseVersion";

        /// <summary>
        /// The attribute text is UploadBatchSize, shorter than the field name.
        /// MetaConfigurationLoader reads it with 100 as the fallback value.
        /// </summary>
        public static readonly string ActivityRecordsUploadBatchSize = "UploadBatchSize";

        /// <summary>
        /// MetaConfigurationLoader reads these three with fallback values of 3, 500 and 2, in this
        /// order.
        /// </summary>
        public static readonly string AuditCoreCopyRetryCount = "AuditCoreCopyRetryCount";
        public static readonly string AuditCoreCopyRetryDelayMilliseconds = "AuditCoreCopyRetryDelayMilliseconds";
        public static readonly string AuditCoreCopyRetryDelayMultiplier = "AuditCoreCopyRetryDelayMultiplier";

        /// <summary>
        /// Yields ManagedObjects\ChildByType('MetaInformation')\ChildByName('Collectors'). It
        /// starts with the bare ManagedObjects name, with no Splitter or Configuration segment
        /// before it.
        /// </summary>
        public static readonly string MetaInformationCollectorsPath =
            ManagedObjectsRootName + Splitter + "ChildByType('MetaInformation')" + Splitter +
            "ChildByName('Collectors')";

        /// <summary>
        /// Template with one placeholder, the audited system guid. It appends ChildByGuidId('{0}')
        /// to the Collectors path and ends with \ReportingSettings.
        /// </summary>
        public static readonly string MetaInformationReportingSettingsPathFormat =
            MetaInformationCollectorsPath + Splitter +
            "ChildByGuidId('{0}')" + Splitter + ContainerReportingSettings;

        /// <summary>
        /// Built the same way as MetaInformationCollectorsPath and ends in RiskAssessment, whose
        /// on/off attribute is RiskAssessmentEnabled.
        /// </summary>
        public static readonly string ProductLicenseStateRiskAssessmentPath = ManagedObjectsRootName + Splitter +
                                                                              "ChildByType('ProductLicenseState')" +
                                                                              Splitter +
                                                                              "ChildByName('ProductLicenseState')" +
                                                                              Splitter +
                                                                              "RiskAssessment";

        public static readonly string RiskAssessmentEnabled = Enabled;

        /// <summary>
        /// Each of these common paths joins Splitter, ConfigurationRootName, CommonSettings and one
        /// child name. EmailNotificationsLoader retrieves CommonEmailNotificationsPath as it is,
        /// with no formatting.
        /// </summary>
        public static readonly string CommonEmailNotificationsPath = Splitter + ConfigurationRootName + Splitter +
                                                                     CommonSettingsRootName + Splitter + EmailsNode;

        public static readonly string CommonReportingSettingsPath = Splitter + ConfigurationRootName + Splitter +
                                                                    CommonSettingsRootName + Splitter +
                                                                    ContainerReportingSettings;

        public static readonly string CommonAuditArchivePath = Splitter + ConfigurationRootName + Splitter +
                                                               CommonSettingsRootName + Splitter + "AuditArchive";

        public static readonly string CollectorsSettingsPath = Splitter + ConfigurationRootName + Splitter +
                                                               CommonSettingsRootName + Splitter +
                                                               "CollectorsSettings";

        public static readonly string UsageStatisticsSettingsPath = Splitter + ConfigurationRootName + Splitter +
                                                                    CommonSettingsRootName + Splitter +
                                                                    "UsageStatisticsSettings";

        /// <summary>
        /// Points at the LongTermArchive child of ManagedObjects, chosen by type, rather than at a
        /// CommonSettings child.
        /// </summary>
        public static readonly string CommonLongTermArchivePath = Splitter + ConfigurationRootName + Splitter +
                                                                  ManagedObjectsRootName + Splitter +
                                                                  "ChildByType('LongTermArchive')";

        public static readonly string ActiveStorageAccount = "Account";
        public static readonly string ActiveStoragePassword = Password;

        /// <summary>
        /// Node type strings. GetScopeItemNode keeps only those children of AuditedSystems whose
        /// type matches AuditSystemNodeType, ignoring case.
        /// </summary>
        public static readonly string AuditSystemNodeType = "AuditedSystem";
        public static readonly string ManagedObjectNodeType = "ManagedObject";
        public static readonly string AccountInfoNodeType = AccountInfoRootName;
        public static readonly string ScopeItemNodeType = "ScopeItem";

        #endregion

        #region names the loaders read under other names

        // The reporting loaders read the ReportingSettings* attributes under these names.
        public const string Database = ReportingSettingsDatabase;
        /// <summary>
        /// These const aliases hold the same text as their targets. C# copies const values into the
        /// assemblies that use them, so those assemblies keep the old text until rebuilt.
        /// </summary>
        public const string SqlServerInstance = ReportingSettingsSqlServerInstance;
        public const string SqlServerUserName = ReportingSettingsUserName;
        public const string SqlServerWindowsAuthentication = ReportingSettingsWindowsAuthentication;
        public const string ContainerReportingsSettingsEnabled = ReportingSettingsEnabled;
        public const string ContainerReportingsSettingsDBName = ReportingSettingsDatabase;
        public const string CommonReportingsSettingsSQLServerInstance = ReportingSettingsSqlServerInstance;
        public const string CommonReportingsSettingsUsername = ReportingSettingsUserName;
        public const string CommonReportingsSettingsPassword = ReportingSettingsPassword;
        public const string CommonReportingsSettingsWindowsAuthentication = ReportingSettingsWindowsAuthentication;

        // StateInTimeSettingsLoader reads the StateInTime* attributes under these names.
        public const string ContainerIncrementalUpdate = StateInTimeIncrementalUpdate;
        /// <summary>
        /// ImportDays is the attribute text; DaysFilterName is a second name for it.
        /// </summary>
        public const string DaysFilterName = StateInTimeImportDays;
        public const string ContainerEffectivePermissions = StateInTimeEffectivePermissions;

        // Node types of scope items (ScopeItemsHelper).
        public const string ProjectNodeType = "Project";
        public const string DomainNodeType = "Domain";
        public const string ContainerNodeType = "Container";
        public const string ServerNodeType = "Server";
        public const string SiteNodeType = "Site";
        public const string WebAppNodeType = "WebApp";
        public const string WebSiteNodeType = "WebSite";

        // ApplicationSettingsNodeProvider: CollectorsSettings\Common\{system}\{container}\{scope}\ApplicationSettings.
        public const string SettingsCommon = "Common";
        public const string ApplicationSettings = "ApplicationSettings";

        /// <summary>
        /// Guid format of node names: 32 digits, no hyphens (as CommonContainerConfigurationHelper
        /// writes container names).
        /// </summary>
        public const string GUIDStringFormat = "N";

        #endregion
    }
}
