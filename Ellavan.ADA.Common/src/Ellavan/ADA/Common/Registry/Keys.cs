namespace Ellavan.ADA.Common.Registry
{
    /// <summary>
    /// Written from its callers (ADChangeReporterKeys, ManagementObjectKeys, RegistryKeysCreator): the
    /// names of the registry values the product's settings are kept under; each value is named as
    /// its constant.
    /// </summary>
    public static class Keys
    {
        public const string AALCollectionVersion = "AALCollectionVersion";
        public const string ADDumperImportMode = "ADDumperImportMode";
        public const string AdminLogBulkSize = "AdminLogBulkSize";
        public const string AllowDataExportToSCOM = "AllowDataExportToSCOM";
        public const string AutoAuditProcessRootDomain = "AutoAuditProcessRootDomain";
        public const string AutoAuditSupressAdjustmentWarnings = "AutoAuditSupressAdjustmentWarnings";
        public const string AutoAuditSupressConflictWarnings = "AutoAuditSupressConflictWarnings";
        public const string AutoAuditThreadTimeout = "AutoAuditThreadTimeout";
        public const string BorderlineEventSearchInterval = "BorderlineEventSearchInterval";
        public const string CleanAutoBackupLogs = "CleanAutoBackupLogs";
        public const string CleanupPerfomance = "CleanupPerfomance";
        public const string CollectLogsAsynchronously = "CollectLogsAsynchronously";
        public const string CollectLogsCurrentDomain = "CollectLogsCurrentDomain";
        public const string CollectLogsMaxThreads = "CollectLogsMaxThreads";
        public const string CollectLogsRootDomain = "CollectLogsRootDomain";
        public const string CollectLogsTimeout = "CollectLogsTimeout";
        public const string Dele_QMP = "Dele_QMP";
        public const string DisplayWorkstationInSummary = "DisplayWorkstationInSummary";
        public const string ErrorAlertingEnabled = "ErrorAlertingEnabled";
        public const string ExcludeCanonicalNameFilter = "ExcludeCanonicalNameFilter";
        public const string FillGroupsId = "FillGroupsId";
        public const string GPOBackup = "GPOBackup";
        public const string GPOParserVersion = "GPOParserVersion";
        public const string GroupMembershipDataCollectionVersion = "GroupMembershipDataCollectionVersion";
        public const string IFV = "IFV";
        public const string IgnoreAALErrors = "IgnoreAALErrors";
        public const string IgnoreAuditCheckResultError = "IgnoreAuditCheckResultError";
        public const string IgnoreRevertedNames = "IgnoreRevertedNames";
        public const string IgnoreRootDCErrors = "IgnoreRootDCErrors";
        public const string IgnoreSchemaChanges = "IgnoreSchemaChanges";
        public const string InstallPath = "InstallPath";
        public const string InstallVersion = "InstallVersion";
        public const string LargeDataOptimizationEnabled = "LargeDataOptimizationEnabled";
        public const string LogCollectorVersion = "LogCollectorVersion";
        public const string LogonCachedItemsCount = "LogonCachedItemsCount";
        public const string LogonEventsOpenSessionsRetentionPeriod = "LogonEventsOpenSessionsRetentionPeriod";
        public const string LogonEventsRetentionPeriod = "LogonEventsRetentionPeriod";
        public const string LogonOperationsThreadsCount = "LogonOperationsThreadsCount";
        public const string LogonResolveOptions = "LogonResolveOptions";
        public const string LogonRetentionMethod = "LogonRetentionMethod";
        public const string LogonSessionRetentionPeriod = "LogonSessionRetentionPeriod";
        public const string LogonSessionsSearchInterval = "LogonSessionsSearchInterval";
        public const string LotusNotesCompatibility = "LotusNotesCompatibility";
        public const string MaxLegacyDumpFileSize = "MaxLegacyDumpFileSize";
        public const string NestedGroupsMembership = "NestedGroupsMembership";
        public const string NonTrustModeEnabled = "NonTrustModeEnabled";
        public const string ObjectRestorationAttempts = "ObjectRestorationAttempts";
        public const string OmitExchange2010ComputerAccountsADCR = "OmitExchange2010ComputerAccountsADCR";
        public const string OmitExchange2010ComputerAccountsECR = "OmitExchange2010ComputerAccountsECR";
        public const string ProcessAccountManagementMembership = "ProcessAccountManagementMembership";
        public const string ProcessBackupLogs = "ProcessBackupLogs";
        public const string RangeLimitMinute565 = "RangeLimitMinute565";
        public const string SaveChangesSupportOption = "SaveChangesSupportOption";
        public const string ShortEmailSubjects = "ShortEmailSubjects";
        public const string ShowNextStepsDialog = "ShowNextStepsDialog";
        public const string ShowReportFooter = "ShowReportFooter";
        public const string ShowReportGeneratorServer = "ShowReportGeneratorServer";
        public const string ShowSchemaAuditWarning = "ShowSchemaAuditWarning";
        public const string ShowSummaryInFooter = "ShowSummaryInFooter";
        public const string ShowSummaryInHeader = "ShowSummaryInHeader";
        public const string SnapshotBound = "SnapshotBound";
        public const string SplitInitiator = "SplitInitiator";
        public const string TraceEvents = "TraceEvents";
        public const string TraceLevel = "TraceLevel";
        public const string TraceLevelEx = "TraceLevelEx";
        public const string UseAgentIniForAutoAudit = "UseAgentIniForAutoAudit";
        public const string WaitServiceTimeout = "WaitServiceTimeout";
        public const string t_SAMAccountNameTimeIntervalForTrackingChanges = "t_SAMAccountNameTimeIntervalForTrackingChanges";
    }
}
