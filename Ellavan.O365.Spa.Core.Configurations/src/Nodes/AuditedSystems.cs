/*
 * Nested static classes form a tree of string keys for reading collector configuration. Each class
 * stands for one node: its Name field holds that node's key, and its other fields hold the keys of
 * settings under it. A caller builds a lookup path by walking the nesting, for example
 * AuditConfiguration.Name, then View.Name, then View.Enabled. Several keys are taken from the
 * common configuration nodes, so both trees use the same strings for those nodes and settings.
 */
using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;

namespace Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes
{
    public static class AuditedSystems
    {
        /// <summary>
        /// The root key comes from the common audited-systems node, so this tree and the common one
        /// start from the same string.
        /// </summary>
        public static readonly string Name = Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.AuditedSystems.Name;

        public static class AicCollectorNode
        {
            public static readonly string Name = "AICCollector";
        }

        public static class SpaOnlineCollectorNode
        {
            public static string Name = "SPOCollector";
            /// <summary>
            /// Enabled is the common collector switch key. The nested View and
            /// ClassifierConfiguration nodes copy it, so every level checks a setting with the same
            /// name.
            /// </summary>
            public static readonly string Enabled = Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.AuditedSystems.CollectorNode.Enabled;
            public static readonly string AutoAudit = "AutoAudit";
            public static readonly string SynchronizeTimePeriod = "SynchronizeTimePeriod";
            public static readonly string SynchronizationTaskWaitTimeout = "SynchronizationTaskWaitTimeout";

            public static class AuditConfiguration
            {
                public static readonly string Name = "AuditConfiguration";

                public static class View
                {
                    public static readonly string Name = "View";

                    /// <summary>
                    /// Reading SpaOnlineCollectorNode.Enabled here runs that class's static
                    /// initializer first, so the value is already set when it is copied. The result
                    /// is still the common Enabled key.
                    /// </summary>
                    public static readonly string Enabled = SpaOnlineCollectorNode.Enabled;
                }
                
            }

            public static class DataClassificationConfiguration
            {
                /// <summary>
                /// The node key is "DataClassification", not the class name, so lookup paths must
                /// use Name rather than the type name.
                /// </summary>
                public static readonly string Name = "DataClassification";

                public static class ClassifierConfiguration
                {
                    public static readonly string Name = "ClassifierConfiguration";

                    public static readonly string Enabled = SpaOnlineCollectorNode.Enabled;

                    public static readonly string UseRestApi = "UseRestApi";

                    public static readonly string ReceiveClassifiedPackTimeoutSeconds = "ReceiveClassifiedPackTimeoutSeconds";

                    /// <summary>
                    /// These three retry keys are also used by the health log retry node below, so
                    /// both retry blocks are written with the same setting names.
                    /// </summary>
                    public static class ReceiveClassificationRetryConfiguration
                    {
                        public static readonly string Name = "ReceiveClassificationRetryConfiguration";

                        public static readonly string Count = "Count";

                        public static readonly string DelayMultiplier = "DelayMultiplier";

                        public static readonly string DelaySeconds = "DelaySeconds";
                    }
                }

                /// <summary>
                /// Each field here is a key for a receiver setting. The values and their meaning
                /// come from the configuration being read, not from this class.
                /// </summary>
                public static class DcReceiverSettings
                {
                    public static readonly string Name = "DcReceiverSettings";

                    public static readonly string ReConsumeIntervalSeconds = "ReConsumeIntervalSeconds";

                    public static readonly string DocumentReadPageSize = "DocumentReadPageSize";

                    public static readonly string DocumentStoreBatchSize = "DocumentStoreBatchSize";

                    public static readonly string DocumentRemoveBatchSize = "DocumentRemoveBatchSize";

                    public static readonly string DocumentSearchBatchSize = "DocumentSearchBatchSize";

                    public static readonly string VacuumRatio = "VacuumRatio";

                    public static readonly string EmptySourceReadIntervalSeconds = "EmptySourceReadIntervalSeconds";

                    public static readonly string SourceListUpdateIntervalSeconds = "SourceListUpdateIntervalSeconds";

                    public static readonly string OldDataRetentionSeconds = "OldDataRetentionSeconds";

                    public static readonly string OldDataDeleteIntervalSeconds = "OldDataDeleteIntervalSeconds";

                    public static readonly string DbExclusiveLock = "DbExclusiveLock";
                }

                public static class HealthLogConfiguration
                {
                    public static readonly string Name = "HealthLogConfiguration";

                    public static readonly string ErrorRetentionMinutes = "ErrorRetentionMinutes";

                    public static readonly string ReceiveErrorsTimeoutSeconds = "ReceiveErrorsTimeoutSeconds";

                    public static class ReceiveErrorsRetryConfiguration
                    {
                        public static readonly string Name = "ReceiveErrorsRetryConfiguration";

                        /// <summary>
                        /// Count, DelayMultiplier and DelaySeconds are bound to the classification
                        /// retry keys. Changing any of those strings changes these as well.
                        /// </summary>
                        public static readonly string Count = DataClassificationConfiguration.ClassifierConfiguration.ReceiveClassificationRetryConfiguration.Count;

                        public static readonly string DelayMultiplier = DataClassificationConfiguration.ClassifierConfiguration.ReceiveClassificationRetryConfiguration.DelayMultiplier;

                        public static readonly string DelaySeconds = DataClassificationConfiguration.ClassifierConfiguration.ReceiveClassificationRetryConfiguration.DelaySeconds;
                    }
                }

                /// <summary>
                /// This class holds only the key names for account, password, domain and server
                /// URL, not any of their values.
                /// </summary>
                public static class RestApiDcReceiverSettings
                {
                    public static readonly string Name = "RestApiDcReceiverSettings";

                    public static readonly string Account = "Account";

                    public static readonly string Password = "Password";

                    public static readonly string Domain = "Domain";

                    public static readonly string ServerUrl = "ServerUrl";
                }
            }

            public static class RequestConfiguration
            {
                public static readonly string Name = "RequestConfiguration";

                public static readonly string RequestDelay = "RequestDelay";

                public static readonly string RetryInterval = "RetryInterval";

                public static readonly string RetryCount = "RetryCount";
            }

            public static class SPOAppProperties
            {
                public static readonly string Name = "SPOAppProperties";
                public static readonly string AppName = "AppName";
                public static readonly string AppId = "AppId";
            }

            public static class SPOConfiguration
            {
                /// <summary>
                /// The node key is "Configuration", unlike the class name.
                /// ScopeItems.Item.SPOConfiguration copies it, so a scope item's nested node is
                /// read with the same key.
                /// </summary>
                public static readonly string Name = "Configuration";
            }

            public static class ScopeItems
            {
                /// <summary>
                /// The scope items key comes from the common collector node, so scope lists are
                /// found under the shared name.
                /// </summary>
                public static readonly string Name = Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.AuditedSystems.CollectorNode.ScopeItems.Name;


                /// <summary>
                /// Item extends the common scope item node and hides its NodeType with "Item"
                /// through new. Code that names the base type still gets the base NodeType value.
                /// </summary>
                public class Item : Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.AuditedSystems.CollectorNode.ScopeItems.Item
                {
                    public new static readonly string NodeType = "Item";

                    public static class SPOConfiguration
                    {
                        public static readonly string Name = SpaOnlineCollectorNode.SPOConfiguration.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Only the node key is defined for this collector. It has no setting keys in this tree.
        /// </summary>
        public static class TeamsCollectorNode
        {
            public static string Name = "TeamsCollector";
        }
    }
}
