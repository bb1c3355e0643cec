namespace Ellavan.O365.AzureAdResources
{
    /// <summary>
    /// Missing from the tree; written from its callers (105 AzureStateInTimeServiceClient, and the
    /// Azure AD parts 101 and 102): the Azure AD collector's names.
    /// </summary>
    public static class CollectorResources
    {
        /// <summary>
        /// The source that the Azure AD collector's service records carry; its event log source.
        /// Named like the other O365 audit services (131 "MS Teams Audit Service", 120
        /// "SharePoint Online Audit Service").
        /// </summary>
        public const string EventSource = "Azure AD Audit Service";

        // Added for 102 (its callers name each use): the ids and texts of the Azure AD and Teams
        // collectors. The instance ids are not in the tree; each is a fixed id of its own here,
        // used the same way by every caller.

        /// <summary>
        /// The Azure AD audited system (AzureAdConfigurationProvider.AzureAdAuditedSystemGuid): the id under
        /// which 118's uploader starts the Azure AD upload (its AzureAdWorkloadId).
        /// </summary>
        public const string AuditedSystemGuidString = "3b7fe85f-cdb0-4004-acef-c05f8036c49b";

        /// <summary>The Microsoft Teams audited system (131's Constants.CollectorID), whose licence the Teams workflows check.</summary>
        public const string MsTeamsAuditedSystemGuid = "e59614da-fbd6-4470-876e-7a54425adaa8";

        /// <summary>The synchronized work item of the management API (audit log) collection.</summary>
        public const string MaapiAzureExchangeInstanceId = "MaapiAzureExchange_5A7C2E91-4D3B-4F6A-8E1C-0B9D2F4A6C83";

        /// <summary>The synchronized work item of the Azure AD snapshot collection.</summary>
        public const string SnapshotInstanceId = "AzureAdSnapshot_7B9D1F3A-5C2E-4A8B-9D6F-1E3A5C7B9D42";

        /// <summary>The product code a summary mail carries (ReportMetaInfo.ProductCode).</summary>
        public const string ProductCode = "AzureAD";

        /// <summary>The source of the Teams collector's service records.</summary>
        public const string TeamsEventSource = "MS Teams Audit Service";

        /// <summary>{0}: the time the summary workflow ran.</summary>
        public const string SummaryWorkflowTechMessageFormat = "Azure AD activity summary processed at {0}.";

        public const string FailedToAcquireExecutionLock = "Failed to acquire the execution lock: another collection of this scope item is running.";

        /// <summary>The Teams management API collection, as 101's Teams workflow manager names it in its trace.</summary>
        public const string MsTeamsManagementApi = "MS Teams Management API";
    }
}
