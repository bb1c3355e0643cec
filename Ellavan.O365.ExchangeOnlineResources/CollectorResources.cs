namespace Ellavan.O365.ExchangeOnlineResources
{
    /// <summary>
    /// Missing from the tree; written from its callers (110 MailboxAuditCollector, and the Exchange
    /// Online parts 111, 113 and 114): the Exchange Online collector's names.
    /// </summary>
    public static class CollectorResources
    {
        /// <summary>
        /// The source that the Exchange Online collector's service records carry. Named like the
        /// other O365 audit services (131 "MS Teams Audit Service", 120 "SharePoint Online Audit
        /// Service", the Azure AD resources' "Azure AD Audit Service").
        /// </summary>
        public const string EventSource = "Exchange Online Audit Service";
            // Added for 111 and 114 (their callers name each use): the Exchange Online collector's
        // configuration node names, lock and file names and texts. Node names are the names the
        // callers give them.

        /// <summary>
        /// The Exchange Online audited system (ExchangeOnlineConfigurationProvider.ExchangeOnlineAuditedSystemGuid):
        /// the id under which 118's uploader starts the Exchange Online upload (its ExchangeOnlineWorkloadId).
        /// </summary>
        public const string AuditedSystemGuidString = "599052be-ebda-469f-a842-d3d64aeb294d";

        /// <summary>The product code a summary mail carries (as the Azure AD resources' "AzureAD").</summary>
        public const string ProductCode = "ExchangeOnline";

        /// <summary>The synchronized work item of the management API (audit log) collection.</summary>
        public const string MaapiAzureExchangeInstanceId = "MaapiAzureExchange";

        /// <summary>The prefix of the real-time collection's execution lock.</summary>
        public const string RealtimeMutexPrefix = "ExchangeOnlineRealtime";

        /// <summary>The instance name the Exchange Online container workflows carry.</summary>
        public const string InstanceNamePrefix = "ExchangeOnline";

        public const string ValidationWorkflowSubsystem = "Exchange Online validation";

        public const string ChangeDumpHandlerNamePrefix = "ChangeDump_";

        public const string PathMapDirectory = "PathMap";

        public const string DataRepository = "Data";

        /// <summary>{0}: the timeout in seconds.</summary>
        public const string StateInTimeExceptionMessage = "The state-in-time data was not collected within {0} seconds.";

        public const string ExchangeOnlineCertificateNameBase = "ExchangeOnline";

        /// <summary>The PowerShell modules that the remote Exchange Online session needs (their published names).</summary>
        public const string ExchangeOnlineManagementModuleName = "ExchangeOnlineManagement";

        public const string PowershellPackageManagementModuleName = "PackageManagement";

        public const string ExchangeOnlineManagementModuleNotFound = "The ExchangeOnlineManagement PowerShell module was not found.";

        public const string TracingSettingsNode = "TracingSettings";
        public const string TracingSettingsLogSize = "LogSize";
        public const string TracingSettingsFilesCount = "FilesCount";
        public const string TracingTracelevels = "TraceLevels";

        public const string CloudAccountInfo = "CloudAccountInfo";
        public const string CloudAccountInfoUserName = "UserName";
        public const string CloudAccountInfoPassword = "Password";

        public const string NombaNodeName = "Nomba";
        public const string NombaEnable = "Enabled";
        public const string NonOwnerSummaryAsCsv = "NonOwnerSummaryAsCsv";
        public const string MailboxOwnersNotificationNodeName = "MailboxOwnersNotification";
        public const string NotifyOnlySelectedMailboxOwners = "NotifyOnlySelectedMailboxOwners";
        public const string NombaNotificationSelectedMailboxOwners = "SelectedMailboxOwners";

        public const string ThrottlingSettingsNodeName = "ThrottlingSettings";
        public const string Coefficient = "Coefficient";
        public const string InitialTimeout = "InitialTimeout";
        public const string IncreaseStep = "IncreaseStep";
        public const string LastDelayTimestamp = "LastDelayTimestamp";
        public const string MaxDelayTimeMs = "MaxDelayTimeMs";

        // Added for 113 (its container workflows and executors): the lock name of a container
        // run ({0}: the workflow instance, {1}: the container) and trace and status texts.
        public const string ContainerWorkflowInstanceId = "{0}_{1}";
        public const string TraceAcquireSingleWorkflowInstance = "Acquiring the single workflow instance ";
        public const string TraceAcquireSingleWorkflowInstanceDelay = " without waiting.";
        /// <summary>{0}: the instance, {1}: whether it was acquired.</summary>
        public const string TraceAcquireSingleWorkflowInstanceSuccessOrFailure = "Single workflow instance {0} acquired: {1}.";
        /// <summary>{0}: the exception.</summary>
        public const string FailedToUploadSnapshot = "Failed to upload the state-in-time snapshot: {0}";
        public const string SnapshotHasBeenCorruptedMessage = "The state-in-time snapshot was not uploaded: ";
        /// <summary>{0}: the exception.</summary>
        public const string FailedToGetConfiguration = "Failed to read the configuration: {0}";
        public const string LicenseFailureMessageStateInTime = "The state-in-time data is not collected: the license is not valid.";
        /// <summary>{0}: the exception.</summary>
        public const string FatalError = "Fatal error: {0}";
        public const string NonValidLicenseWarning = "The Exchange Online data is not collected: the license is not valid.";
    }
}
