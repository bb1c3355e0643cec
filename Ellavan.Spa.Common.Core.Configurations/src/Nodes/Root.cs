/*
 * Lays out the main configuration tree under the root node \EllavanAuditor as nested static
 * classes. Each Name field is a node name, and the other strings are attribute names. Some nodes
 * under CollectorsSettings also carry a Path, built by joining the enclosing class's Path,
 * Separator.Value and the node's Name. Full paths therefore grow one level at a time from
 * Root.Name. Reading a Path first runs the static initialization of each enclosing class it refers
 * to.
 */
namespace Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes
{
    public static class Root
    {
        /// <summary>
        /// Verbatim string, so this is a single leading backslash. It also serves as the first
        /// segment of every Path below.
        /// </summary>
        public static readonly string Name = @"\EllavanAuditor";

        public static class CommonSettings
        {
            public static readonly string Name = "CommonSettings";
            public static class ShortTermArchive
            {
                public static readonly string Name = "ShortTermArchive";
                /// <summary>
                /// ShortTermArchive and AuditArchive both use the key "Path". Only the parent node
                /// name tells them apart.
                /// </summary>
                public static readonly string Path = "Path";
            }
            public static class EmailNotifications
            {
                public static readonly string Name = "EmailNotifications";
                public static readonly string PortNumber = "PortNumber";
                public static readonly string SenderAddress = "SenderAddress";
                public static readonly string SmtpAuthentication = "SmtpAuthentication";
                public static readonly string UserName = "UserName";
                public static readonly string Password = "Password";
                public static readonly string SmtpServer = "SmtpServer";
                public static readonly string Ssl = "Ssl";
                public static readonly string ImplicitSsl = "ImplicitSsl";
            }
            public static class AuditArchive
            {
                /// <summary>
                /// Retention periods for audited data and for sessions are kept under two separate
                /// keys.
                /// </summary>
                public static readonly string Name = "AuditArchive";
                public static readonly string Path = "Path";
                public static readonly string RetentionPeriodForAuditedData = "RetentionPeriodForAuditedData";
                public static readonly string RetentionPeriodForSessions = "RetentionPeriodForSessions";
                public static readonly string UseCustomAccount = "UseCustomAccount";
            }
            public static class ReportingSettings
            {
                public static readonly string Name = "ReportingSettings";
                public static readonly string Database = "Database";
                public static readonly string Enabled = "Enabled";
                public static readonly string Password = "Password";
                /// <summary>
                /// Report manager and report server have their own URL and credential keys,
                /// separate from the database UserName and Password keys.
                /// </summary>
                public static readonly string ReportManagerUrl = "ReportManagerUrl";
                public static readonly string ReportServerPassword = "ReportServerPassword";
                public static readonly string ReportServerUrl = "ReportServerUrl";
                public static readonly string ReportServerUserName = "ReportServerUserName";
                public static readonly string SqlServerInstance = "SqlServerInstance";
                public static readonly string UserName = "UserName";
                public static readonly string WindowsAuthentication = "WindowsAuthentication";
            }
        }

        public static class MetaInformation
        {
            public static readonly string Name = "MetaInformation";

            public static class Collectors
            {
                public static readonly string Name = "Collectors";
                public static readonly string ActivityRecordCount = "ActivityRecordCount";
                /// <summary>
                /// These three keys are stored flat on the Collectors node with an "AuditArchive_"
                /// prefix rather than under a child node.
                /// </summary>
                public static readonly string AuditArchiveCopyRetryCount = "AuditArchive_CopyRetryCount";
                public static readonly string AuditArchiveCopyRetryDelayMilliseconds = "AuditArchive_CopyRetryDelayMilliseconds";
                public static readonly string AuditArchiveCopyRetryDelayMultiplier = "AuditArchive_CopyRetryDelayMultiplier";

                public static class Item
                {
                    /// <summary>
                    /// Item.Name holds the same text as its nested ReportingSettings.Name, so both
                    /// resolve to the same node name.
                    /// </summary>
                    public static readonly string Name = "ReportingSettings";

                    public static class ReportingSettings
                    {
                        public static readonly string Name = "ReportingSettings";
                        public static readonly string DatabaseCollectorCode = "DatabaseCollectorCode";
                        public static readonly string DatabaseVersion = "DatabaseVersion";
                        public static readonly string DefaultDatabaseName = "DefaultDatabaseName";
                    }
                }
            }
        }

        public static class ManagedObjects
        {
            public static readonly string Name = "ManagedObjects";
            public static readonly string AICDatabase = "AICDatabase";
        }

        public static class CollectorsSettings
        {
            public static readonly string Name = "CollectorsSettings";
            /// <summary>
            /// Name must stay declared above Path, because static fields initialize in textual
            /// order. If Name came later it would still be null here, and C# concatenation would
            /// treat it as empty, giving "\EllavanAuditor\" instead of
            /// "\EllavanAuditor\CollectorsSettings".
            /// </summary>
            public static readonly string Path = Root.Name + Separator.Value + Name;

            /// <summary>The on-premises SharePoint collector's settings (121 Root: the SPO state-in-time settings share its key name).</summary>
            public static class WssCollectorSettingsNode
            {
                public static class WssSitConfiguration
                {
                    public static readonly string Name = "WssSitConfiguration";
                }
            }

            public static class SpaCollectorSettingsNode
            {
                /// <summary>
                /// The collector node is identified by this fixed GUID-formatted string rather than
                /// a readable word. Every Path beneath it includes this segment.
                /// </summary>
                public static readonly string Name = "d75975f9-51cf-d137-5da5-56fd4c29aa72";
                /// <summary>
                /// Yields "\EllavanAuditor\CollectorsSettings\" followed by the Name above. Reading
                /// it first initializes CollectorsSettings and, through it, Root.
                /// </summary>
                public static readonly string Path = Root.CollectorsSettings.Path + Separator.Value + Name;

                public static class SpaSitConfiguration
                {
                    public static readonly string Name = "SpaSitConfiguration";
                    /// <summary>
                    /// Appends "\SpaSitConfiguration" to the collector node's path. Name sits above
                    /// this line for the same ordering reason as in CollectorsSettings.
                    /// </summary>
                    public static readonly string Path = Root.CollectorsSettings.SpaCollectorSettingsNode.Path + Separator.Value + Name;
                    /// <summary>The node's name as 120 (Ellavan.O365.Spa.Core) reads it under a product's settings.</summary>
                    public static readonly string Value = Name;
                    /// <summary>
                    /// The attribute and child names that follow are flat strings with no Path of
                    /// their own. The CustomCertificates* and Timeouts* entries share a prefix with
                    /// CustomCertificatesName and TimeoutsName.
                    /// </summary>
                    public static readonly string DbUploaderLockStatusAttributeName = "DbUploaderLockStatus";
                    public static readonly string CustomCertificatesName = "CustomCertificates";
                    public static readonly string CustomCertificatesSerialName = "Serial";
                    public static readonly string CustomCertificatesStoreName = "StoreName";
                    public static readonly string TimeoutsName = "Timeouts";
                    public static readonly string TimeoutsRefreshName = "RefreshPeriod";
                    public static readonly string TimeoutsCleanCachesName = "CleanCachesPeriod";
                    public static readonly string TimeoutsCleanLocalStorageName = "CleanLocalStoragePeriod";
                    public static readonly string TimeoutsCleanRemoteStorageName = "CleanRemoteStoragePeriod";
                    public static readonly string TimeoutsStopContainerTaskManagerName = "StopContainerTaskManagerTimeout";

                    public static class RiskAssessmentConfiguration
                    {
                        public static readonly string Name = "RiskAssessmentConfiguration";
                        /// <summary>
                        /// Adds one more level to the chain:
                        /// ...\SpaSitConfiguration\RiskAssessmentConfiguration.
                        /// </summary>
                        public static readonly string Path = Root.CollectorsSettings.SpaCollectorSettingsNode.SpaSitConfiguration.Path + Separator.Value + Name;

                        public static class ProxyConfiguration
                        {
                            public static readonly string Name = "ProxyConfiguration";
                            /// <summary>
                            /// Deepest path here: "\EllavanAuditor\CollectorsSettings\" plus the
                            /// collector node name, then
                            /// "\SpaSitConfiguration\RiskAssessmentConfiguration\ProxyConfiguration".
                            /// </summary>
                            public static readonly string Path = Root.CollectorsSettings.SpaCollectorSettingsNode.SpaSitConfiguration.RiskAssessmentConfiguration.Path + Separator.Value + Name;

                            public static readonly string FailedAttemptsCount = "FailedAttemptsCount";
                            /// <summary>
                            /// The stored key text carries a "Seconds" suffix that these field
                            /// names leave out.
                            /// </summary>
                            public static readonly string RetryPeriodOnFail = "RetryPeriodOnFailSeconds";
                            public static readonly string RetryPeriodOnBusy = "RetryPeriodOnBusySeconds";
                            public static readonly string RetryPeriodOnUnreachable = "RetryPeriodOnUnreachableSeconds";
                        }
                    }
                }

                public static class SpaUsageStatistics
                {
                    /// <summary>
                    /// Stored as "UsageStatistics", not the class name, and it has no Path, unlike
                    /// its sibling SpaSitConfiguration.
                    /// </summary>
                    public static readonly string Name = "UsageStatistics";
                    public static readonly string SendPeriodMinutes = "SendPeriodMinutes";
                }
            }
        }

        public static class UsageStatisticsSettings
        {
            /// <summary>
            /// Sits directly under Root, beside CollectorsSettings. It holds separate switches for
            /// usage statistics and for Teams metrics.
            /// </summary>
            public static readonly string Name = "UsageStatisticsSettings";
            public static readonly string Enabled = "Enabled";
            public static readonly string EnabledTeamsMetrics = "EnabledTeamsMetrics";
        }
    }
}
