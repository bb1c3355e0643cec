// Node and attribute names of the on-premises Spa collector that 143 (Ellavan.Spa.Common.Sit,
// chiefly ConfigurationExtractor) reads, added beside SpaCoreNodes.cs (its classes are made partial
// for this). Each node name is its class name and each attribute name is its field name, as in
// SpaCoreNodes.cs and 142's node classes; the AIC switch is "AICEnable", as 142 stores it.
namespace Ellavan.Spa.Core.Configurations.Interfaces.Nodes
{
    public static partial class AuditedSystems
    {
        public static readonly string Name = "AuditedSystems";
        public static partial class SpaCollectorNode
        {
            public static readonly string Enabled = "Enabled";
            public static partial class AIC
            {
                public static readonly string DatabaseName = "DatabaseName";
                public static readonly string Enable = "AICEnable";
            }
            public static partial class SPAConfiguration
            {
                public static partial class AIC
                {
                    public static partial class CollectConfiguration
                    {
                        public static readonly string Period = "Period";
                        public static readonly string StartCollecting = "StartCollecting";
                    }
                    public static partial class TimeoutConfiguration
                    {
                        public static readonly string AicSessionSnapshotRetentionPeriod = "AicSessionSnapshotRetentionPeriod";
                        public static readonly string CleanAicPeriod = "CleanAicPeriod";
                        public static readonly string RemoveFromAicSessionPeriod = "RemoveFromAicSessionPeriod";
                        public static readonly string UploadingAicSessionToDbPeriod = "UploadingAicSessionToDbPeriod";
                    }
                }
                public static partial class StateInTimeReporting
                {
                    public static readonly string UpdateClassificationSettingsInterval = "UpdateClassificationSettingsInterval";
                    public static readonly string Name = "StateInTimeReporting";
                    public static partial class CollectConfiguration
                    {
                        public static readonly string Period = "Period";
                        public static readonly string StartCollecting = "StartCollecting";
                    }
                    public static partial class DatabaseConfiguration
                    {
                        public static readonly string BulkInsertConstraintCheckMode = "BulkInsertConstraintCheckMode";
                        public static readonly string ConnectionTimeout = "ConnectionTimeout";
                        public static readonly string HiddenObjectsMaxCount = "HiddenObjectsMaxCount";
                        public static readonly string HiddenSiteCollectionsCountDivisor = "HiddenSiteCollectionsCountDivisor";
                        public static readonly string MaxDatabaseIdValue = "MaxDatabaseIdValue";
                        public static readonly string OperationTimeout = "OperationTimeout";
                        public static readonly string OptimizeDatabasePeriod = "OptimizeDatabasePeriod";
                        public static readonly string ValidateDatabasePeriod = "ValidateDatabasePeriod";
                        public static partial class BulkImportConfiguration
                        {
                            public static readonly string ConfObjectsBulkCount = "ConfObjectsBulkCount";
                            public static readonly string ConfObjectsMaxBulkSize = "ConfObjectsMaxBulkSize";
                            public static readonly string ConfObjectsRisksBulkCount = "ConfObjectsRisksBulkCount";
                            public static readonly string ConfSecurityAclBulkCount = "ConfSecurityAclBulkCount";
                            public static readonly string ConfSecurityAclMaxBulkSize = "ConfSecurityAclMaxBulkSize";
                            public static readonly string ConfSecurityObjectsBulkCount = "ConfSecurityObjectsBulkCount";
                            public static readonly string ConfSubjectMembershipBulkCount = "ConfSubjectMembershipBulkCount";
                            public static readonly string SubjectOnObjectBulkCount = "SubjectOnObjectBulkCount";
                        }
                        public static partial class DeadLockRetryConfiguration
                        {
                            public static partial class HistoricalSessionConfiguration
                            {
                                public static readonly string Count = "Count";
                                public static readonly string Delay = "Delay";
                            }
                            public static partial class ZeroSessionConfiguration
                            {
                                public static readonly string Count = "Count";
                                public static readonly string Delay = "Delay";
                            }
                        }
                    }
                    public static partial class TimeoutConfiguration
                    {
                        public static readonly string CalculateSnapshotMetricsPeriod = "CalculateSnapshotMetricsPeriod";
                        public static readonly string CheckAvailableSnapshotsPeriod = "CheckAvailableSnapshotsPeriod";
                        public static readonly string ClearRemoteStoragePeriod = "ClearRemoteStoragePeriod";
                        public static readonly string CreatingHistoricalSessionsPeriod = "CreatingHistoricalSessionsPeriod";
                        public static readonly string RemovingFromZeroSessionPeriod = "RemovingFromZeroSessionPeriod";
                        public static readonly string SynchronizationPeriod = "SynchronizationPeriod";
                        public static readonly string UploadingMetricsToAuditCorePeriod = "UploadingMetricsToAuditCorePeriod";
                        public static readonly string UploadingToRemoteStoragePeriod = "UploadingToRemoteStoragePeriod";
                        public static readonly string UploadingZeroSessionToDbPeriod = "UploadingZeroSessionToDbPeriod";
                        public static readonly string ZeroSessionSnapshotRetentionPeriod = "ZeroSessionSnapshotRetentionPeriod";
                    }
                }
            }
            public static partial class ScopeItems
            {
                public static partial class Item
                {
                    public static readonly string AuditAllFarm = "AuditAllFarm";
                    public static partial class SPAConfiguration
                    {
                        public static partial class StateInTimeReporting
                        {
                            public static partial class CollectConfiguration
                            {
                                public static readonly string CollectListItems = "CollectListItems";
                                public static readonly string CollectSharedByLinkObjects = "CollectSharedByLinkObjects";
                                public static readonly string ListItemQueryRowLimit = "ListItemQueryRowLimit";
                                public static readonly string SiteCollectionType = "SiteCollectionType";
                                public static readonly string ThreadCount = "ThreadCount";
                            }
                            public static partial class ConnectionConfiguration
                            {
                                public static readonly string Application = "Application";
                                public static readonly string AuthMode = "AuthMode";
                                public static readonly string CloudAppId = "CloudAppId";
                                public static readonly string CloudAppName = "CloudAppName";
                                public static readonly string SPAppClientId = "SPAppClientId";
                                public static readonly string SPAppClientSecret = "SPAppClientSecret";
                            }
                            public static partial class ProxyConfiguration
                            {
                                public static readonly string FailedAttemptsCount = "FailedAttemptsCount";
                                public static readonly string UpdateStatePeriod = "UpdateStatePeriod";
                                public static readonly string UpdateStatePeriodOnFail = "UpdateStatePeriodOnFail";
                            }
                            public static partial class RequestConfiguration
                            {
                                public static readonly string MaxResponseLength = "MaxResponseLength";
                                public static readonly string NetworkErrorDelay = "NetworkErrorDelay";
                                public static readonly string NetworkErrorRetryMaxCount = "NetworkErrorRetryMaxCount";
                                public static readonly string RequestDelay = "RequestDelay";
                                public static readonly string RequestTimeout = "RequestTimeout";
                                public static readonly string RetryCount = "RetryCount";
                                public static readonly string RetryFactor = "RetryFactor";
                                public static readonly string RetryInterval = "RetryInterval";
                                public static readonly string ThrottlingErrorRetryMaxCount = "ThrottlingErrorRetryMaxCount";
                            }
                            public static partial class ResolveAdConfiguration
                            {
                                public static readonly string MinGapBeforeExpiration = "MinGapBeforeExpiration";
                                public static readonly string RequestTimeout = "RequestTimeout";
                                public static readonly string ResolveOnAgent = "ResolveOnAgent";
                                public static readonly string RetryTimeout = "RetryTimeout";
                                public static readonly string RowLimit = "RowLimit";
                                public static readonly string SimpleRequestTimeout = "SimpleRequestTimeout";
                                public static readonly string ThreadCount = "ThreadCount";
                            }
                        }
                    }
                }
            }
            public static partial class StateInTimeReporting
            {
                public static readonly string Enabled = "Enabled";
            }
        }
    }
}

namespace Ellavan.Spa.Core.Configurations.Interfaces.Nodes
{
    // The risk assessment upload request that 143's RaServiceProxy builds for the audit service: a
    // request node, one sub-request per monitoring plan, one child per risk. The names are inferred
    // from the member names (nothing in the tree reads them back).
    public static class RiskAssessmentUploadRequestNode
    {
        public static readonly string Name = "RiskAssessmentUploadRequest";

        public static class RiskAssessmentUploadSubRequestNode
        {
            public static readonly string Type = "RiskAssessmentUploadSubRequest";
            public static readonly string MonitoringPlan = "MonitoringPlan";
        }
    }

    public static class RiskNode
    {
        public static readonly string Value = "Value";
        public static readonly string MaxValue = "MaxValue";
        public static readonly string CollectionTime = "CollectionTime";
    }
}
