using Ellavan.AuditCore;

namespace Ellavan.Common.Sit.Configuration.NodesReader
{
    /// <summary>
    /// Key names for the configuration tree; each nested class mirrors one node level, and each
    /// Name field holds the key of that node.
    /// </summary>
    public static class NodeNames
    {
        /// <summary>
        /// Separate root tree for the audit archive, read apart from Root.
        /// </summary>
        public static class AuditArchiveRoot
        {
            /// <summary>
            /// Keys come from global::v.cv at type initialization, so none of these fields is a
            /// compile-time constant and none can be used in a switch case or attribute.
            /// </summary>
            public static readonly string Name = global::v.cv(632068917);
            public static class LongTermStorage
            {
                public static readonly string Name = global::v.cv(632068891);
                public static class ActiveStorage
                {
                    public static readonly string Name = global::v.cv(632067308);
                    public static readonly string Account = global::v.cv(632067320);
                    /// <summary>
                    /// Resolves through the same id as the other Password keys, so all of them name
                    /// the same key.
                    /// </summary>
                    public static readonly string Password = global::v.cv(632068874);
                }
            }
        }
        /// <summary>
        /// Main configuration tree: common settings, managed containers and meta information.
        /// </summary>
        public static class Root
        {
            public static readonly string Name = global::v.cv(632069241);
            /// <summary>
            /// Settings shared by every container; per-container values under ManagedObjects sit
            /// beside these.
            /// </summary>
            public static class CommonSettings
            {
                public static readonly string Name = global::v.cv(632068370);
                public static class AuditArchive
                {
                    public static readonly string Name = global::v.cv(632068929);
                    public static readonly string UseCustomAccount = global::v.cv(632068958);
                    public static readonly string RetentionPeriodForAuditedData = global::v.cv(632068983);
                    public static readonly string Path = global::v.cv(632069011);
                }
                public static class ReportingSettings
                {
                    public static readonly string Name = global::v.cv(632069016);
                    public static readonly string Database = global::v.cv(632069040);
                    public static readonly string Enabled = global::v.cv(632069057);
                    /// <summary>
                    /// Same id as the other Password keys; renaming one id here would split nodes
                    /// that share a key.
                    /// </summary>
                    public static readonly string Password = global::v.cv(632068874);
                    public static readonly string ReportManagerUrl = global::v.cv(632069075);
                    public static readonly string ReportServerPassword = global::v.cv(632069100);
                    public static readonly string ReportServerUrl = global::v.cv(632068609);
                    public static readonly string ReportServerUserName = global::v.cv(632068635);
                    public static readonly string SqlServerInstance = global::v.cv(632068656);
                    public static readonly string UserName = global::v.cv(632068680);
                    public static readonly string WindowsAuthentication = global::v.cv(632068697);
                }
                /// <summary>
                /// SQLASit settings at common level; a class of the same name under AuditedSystems
                /// holds the per-container values.
                /// </summary>
                public static class SQLASit
                {
                    public static readonly string Name = global::v.cv(632068844);
                    public static readonly string MaximumCollectedItems = global::v.cv(632068862);
                    public static class CpuThrottlingSettings
                    {
                        public static readonly string Name = global::v.cv(632068733);
                        public static readonly string CpuThrottlingMode = global::v.cv(632068753);
                        public static readonly string ThrottlingRatePercent = global::v.cv(632068777);
                    }
                    /// <summary>
                    /// Node holding the root service configuration at common level.
                    /// </summary>
                    public static class RootService
                    {
                        public static readonly string Name = global::v.cv(632068813);
                    }
                    /// <summary>
                    /// Node holding the named service configurations at common level.
                    /// </summary>
                    public static class Services
                    {
                        public static readonly string Name = global::v.cv(632068827);
                    }
                }
            }
            /// <summary>
            /// Holds one child per container; ContainerId stands for the container's own node.
            /// </summary>
            public static class ManagedObjects
            {
                public static readonly string Name = global::v.cv(632069584);
                /// <summary>
                /// Not a literal key: the container node's position under ManagedObjects.
                /// </summary>
                public static class ContainerId
                {
                    public static readonly string ContainerName = global::v.cv(632069579);
                    public static class AccountInfo
                    {
                        public static readonly string Name = global::v.cv(632068397);
                        public static readonly string UserName = global::v.cv(632068680);
                        public static readonly string Password = global::v.cv(632068874);
                    }
                    public static class AuditedSystems
                    {
                        /// <summary>
                        /// Same Enabled key as ReportingSettings and Service, read at a different
                        /// level.
                        /// </summary>
                        public static readonly string Name = global::v.cv(632069537);
                        public static readonly string Enabled = global::v.cv(632069057);
                        public static class SQLASit
                        {
                            public static readonly string Name = global::v.cv(632068844);
                            public static class DatabaseConfiguration
                            {
                                public static readonly string Name = global::v.cv(632070049);
                                public static class BulkImportSettings
                                {
                                    public static readonly string Name = global::v.cv(632068411);
                                    public static readonly string ConfSecurityAclMaxBulkSize = global::v.cv(632068434);
                                    public static readonly string ConfSecurityAclBulkCount = global::v.cv(632068465);
                                    public static readonly string ConfObjectsMaxBulkSize = global::v.cv(632068498);
                                    public static readonly string ConfObjectsBulkCount = global::v.cv(632068533);
                                    public static readonly string ConfSecurityObjectsBulkCount = global::v.cv(632068554);
                                    public static readonly string SubjectOnObjectBulkCount = global::v.cv(632068599);
                                    public static readonly string ConfSubjectMembershipBulkCount = global::v.cv(632068104);
                                }
                                /// <summary>
                                /// Historical and zero sessions share the Count and DelaySeconds
                                /// keys and differ only by their parent node.
                                /// </summary>
                                public static class DeadlockRetryConfiguration
                                {
                                    public static readonly string Name = global::v.cv(632068218);
                                    public static class HistoricalSession
                                    {
                                        public static readonly string Name = global::v.cv(632068147);
                                        public static readonly string Count = global::v.cv(632068171);
                                        public static readonly string DelaySeconds = global::v.cv(632068191);
                                    }
                                    public static class ZeroSession
                                    {
                                        public static readonly string Name = global::v.cv(632068204);
                                        /// <summary>
                                        /// Same ids as HistoricalSession, so both subsections are
                                        /// read with one key set.
                                        /// </summary>
                                        public static readonly string Count = global::v.cv(632068171);
                                        public static readonly string DelaySeconds = global::v.cv(632068191);
                                    }
                                }
                                public static class UploadConfiguration
                                {
                                    public static readonly string Name = global::v.cv(632068249);
                                    public static readonly string HiddenObjectsMaxCount = global::v.cv(632068287);
                                    public static readonly string HiddenSegmentsCountDivisor = global::v.cv(632068307);
                                    public static readonly string BulkInsertConstraintCheckMode = global::v.cv(632068338);
                                    public static readonly string MaxDatabaseIdValue = global::v.cv(632069918);
                                    public static readonly string ConnectionTimeoutSeconds = global::v.cv(632069941);
                                    public static readonly string OperationTimeoutSeconds = global::v.cv(632069974);
                                    public static readonly string ValidateDatabasePeriodMinutes = global::v.cv(632069992);
                                    public static readonly string DbLockStatus = global::v.cv(632070036);
                                }
                            }
                            public static class Services
                            {
                                public static readonly string Name = global::v.cv(632068827);
                            }
                            public static class SessionLifetime
                            {
                                public static readonly string Name = global::v.cv(632070085);
                                public static readonly string HistoricalSessionsLifetimeMonths = global::v.cv(632070111);
                                public static readonly string SnapshotDatabaseZeroSessionLifeTimeMinutes = global::v.cv(632070136);
                                public static readonly string SnapshotHistoricalSessionLifeTimeMinutes = global::v.cv(632069687);
                            }
                        }
                        /// <summary>
                        /// Items audited inside a container; ItemId below stands for each item's
                        /// own node.
                        /// </summary>
                        public static class ScopeItems
                        {
                            public static readonly string Name = global::v.cv(632069501);
                            public static class ItemId
                            {
                                /// <summary>
                                /// Keeps its underscore name as written; value comes from its own
                                /// id, like the others.
                                /// </summary>
                                public static readonly string audit_item_value = global::v.cv(632066284);
                                public static class AccountInfo
                                {
                                    public static readonly string Name = global::v.cv(632068397);
                                    public static readonly string DefaultAccount = global::v.cv(632069720);
                                    public static readonly string UserName = global::v.cv(632068680);
                                    public static readonly string Password = global::v.cv(632068874);
                                }
                                /// <summary>
                                /// Item-level SQLASit settings, the third level after common and
                                /// container.
                                /// </summary>
                                public static class SQLASit
                                {
                                    public static readonly string Name = global::v.cv(632068844);
                                    public static readonly string ThreadsCount = global::v.cv(632069458);
                                    /// <summary>
                                    /// Name spelled as it stands; code that reads this key refers
                                    /// to it by this name.
                                    /// </summary>
                                    public static readonly string SnaphotType = global::v.cv(632069487);
                                    public static class CleanSnapshotCollectorConfiguration
                                    {
                                        public static readonly string Name = global::v.cv(632069747);
                                        public static readonly string KeepFailSnapshotCount = global::v.cv(632069785);
                                        public static readonly string KeepFailDirectoryCount = global::v.cv(632069821);
                                    }
                                    /// <summary>
                                    /// Item-level retry uses TimeoutSeconds, not the DelaySeconds
                                    /// of the database-level sections.
                                    /// </summary>
                                    public static class DeadlockRetryConfiguration
                                    {
                                        public static readonly string Name = global::v.cv(632068218);
                                        public static readonly string Count = global::v.cv(632068171);
                                        public static readonly string TimeoutSeconds = global::v.cv(632069840);
                                    }
                                    public static class MembershipConfiguration
                                    {
                                        public static readonly string Name = global::v.cv(632069867);
                                        public static readonly string MaxThreads = global::v.cv(632069389);
                                        public static readonly string PageSize = global::v.cv(632069404);
                                        public static readonly string RetryCount = global::v.cv(632069421);
                                        public static readonly string RetryTimeoutSeconds = global::v.cv(632069436);
                                    }
                                    public static class Services
                                    {
                                        public static readonly string Name = global::v.cv(632068827);
                                    }
                                }
                            }
                        }
                        public static class StateInTimeReporting
                        {
                            public static readonly string Name = global::v.cv(632069516);
                            public static readonly string Enabled = global::v.cv(632069057);
                        }
                    }
                    /// <summary>
                    /// Container-level reporting; UseDefault sits beside the common-level values.
                    /// </summary>
                    public static class ReportingSettings
                    {
                        public static readonly string Name = global::v.cv(632069016);
                        public static readonly string Database = global::v.cv(632069040);
                        public static readonly string Enabled = global::v.cv(632069057);
                        public static readonly string UseDefault = global::v.cv(632069564);
                        public static readonly string UserName = global::v.cv(632068680);
                        public static readonly string Password = global::v.cv(632068874);
                        public static readonly string WindowsAuthentication = global::v.cv(632068697);
                    }
                }
                /// <summary>
                /// Reporting at ManagedObjects level has only Name, Database, Enabled and
                /// UseDefault, without credentials.
                /// </summary>
                public static class ReportingSettings
                {
                    public static readonly string Name = global::v.cv(632069016);
                    public static readonly string Database = global::v.cv(632069040);
                    public static readonly string Enabled = global::v.cv(632069057);
                    public static readonly string UseDefault = global::v.cv(632069564);
                }
            }
            public static class MetaInformation
            {
                public static readonly string Name = global::v.cv(632069231);
                public static class Collectors
                {
                    public static readonly string Name = global::v.cv(632069200);
                    /// <summary>
                    /// Stands for each collector's own node under Collectors, not a literal key.
                    /// </summary>
                    public static class CollectorId
                    {
                        public static class ReportingSettings
                        {
                            public static readonly string Name = global::v.cv(632069016);
                            public static readonly string CompatibleCollectorCodes = global::v.cv(632069611);
                            public static readonly string DatabaseCollectorCode = global::v.cv(632069132);
                            public static readonly string DatabaseVersion = global::v.cv(632069152);
                            public static readonly string DefaultDatabaseName = global::v.cv(632069178);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Keys inside every service node at any level.
        /// </summary>
        /// <summary>
        /// Lost from the decompiled tree: the item attribute that the item parsers key items by. It
        /// is the attribute ItemKeyConverter keys them by (audit_item_value), so that the item keys
        /// of all the parsers match.
        /// </summary>
        public static class Metainformation
        {
            public static readonly string VersionAttribute = Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.audit_item_value;
        }
        public static class Service
        {
            public static readonly string Enabled = global::v.cv(632069057);
            public static readonly string OnAbortRetryOptions = global::v.cv(632062814);
            public static readonly string OnFailedRetryOptions = global::v.cv(632062836);
            public static readonly string ThreadPolicy = global::v.cv(632062857);
            public static class DailyScheduleOptions
            {
                /// <summary>
                /// Options class names are plain literals, unlike the keys, so they are
                /// compile-time constants; spellings such as Pereodic must match stored data
                /// exactly.
                /// </summary>
                public const string Name = "DailyScheduleOptions";
                /// <summary>
                /// Period and ForceFirst share ids across the schedule and retry options.
                /// </summary>
                public static readonly string Period = global::v.cv(632069267);
                public static readonly string DayStartTime = global::v.cv(632069286);
                public static readonly string ForceFirst = global::v.cv(632069299);
            }
            public static class ErrorHandlingConfiguration
            {
                public static readonly string Name = global::v.cv(632069314);
                public static readonly string RetentionCount = global::v.cv(632069342);
            }
            public static class NoScheduleOptions
            {
                public const string Name = "NoScheduleOptions";
                public static readonly string ForceFirst = global::v.cv(632069299);
            }
            /// <summary>
            /// Name spelled as it stands; the literal must match stored data, so fixing the
            /// spelling breaks reads.
            /// </summary>
            public static class PereodicRetryOptions
            {
                public const string Name = "PereodicRetryOptions";
                public static readonly string Period = global::v.cv(632069267);
                public static readonly string MaxCount = global::v.cv(632069353);
            }
            public static class PereodicScheduleOptions
            {
                public const string Name = "PereodicScheduleOptions";
                public static readonly string Period = global::v.cv(632069267);
                public static readonly string ForceFirst = global::v.cv(632069299);
            }
            /// <summary>
            /// Holds Numerator, Denominator, InitialPeriod and MaxPeriod for a retry period that
            /// scales between the two bounds.
            /// </summary>
            public static class ScalableRetryOptions
            {
                public const string Name = "ScalableRetryOptions";
                public static readonly string Numerator = global::v.cv(632069370);
                public static readonly string Denominator = global::v.cv(632062730);
                public static readonly string InitialPeriod = global::v.cv(632062744);
                public static readonly string MaxPeriod = global::v.cv(632062772);
            }
            public static class ScheduleOptions
            {
                public static readonly string Name = global::v.cv(632062788);
            }
            /// <summary>
            /// Marks the no-retry choice; carries no keys of its own.
            /// </summary>
            public static class NoRetryOptions
            {
                public const string Name = "NoRetryOptions";
            }
        }
    }
}
