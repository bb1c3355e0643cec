/*
 * Names the nodes and attributes of the audited-systems branch of the configuration tree as nested
 * static classes that mirror the tree, so a lookup reads
 * AuditedSystems.CollectorNode.ScopeItems.Name instead of literal text. Some entries are objects
 * rather than strings. They come from a GetDefault method that hands out one shared instance per
 * type, and their readonly fields supply further key names. The SPAConfiguration branch repeats
 * the AIC and StateInTimeReporting names one level deeper, while the like-named siblings under
 * CollectorNode are separate classes with their own flag keys.
 */
namespace Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes
{
    public static class AuditedSystems
    {
        public static readonly string Name = "AuditedSystems";
        public static class CollectorNode
        {
            public static readonly string Enabled = "Enabled";
            /// <summary>
            /// Gives access to the Workstation node name and its Enabled key. This is the same
            /// Workstation object that every other
            /// InstanceSettingsTemplate&lt;Workstation&gt;.GetDefault() call returns.
            /// </summary>
            public static readonly Workstation Workstation = InstanceSettingsTemplate<Workstation>.GetDefault();

            public static class ScopeItems
            {
                public static readonly string Name = "ScopeItems";

                /// <summary>
                /// All of Item's keys are static, and inheriting
                /// InstanceSettingsTemplate&lt;Item&gt; also gives it Item.GetDefault(), which
                /// returns a single shared Item.
                /// </summary>
                public class Item : InstanceSettingsTemplate<Item>
                {
                    public static readonly string Value = "audit_item_value";
                    public static readonly string CredentialsTypeAttribute = "credentials_type";
                    /// <summary>
                    /// Written as Nodes.AccountInfo so the name binds to the type, not to the field
                    /// of the same name being declared. AccountInfo.GetDefault returns
                    /// AccountInfo's own shared instance, which adds DefaultAccount to the common
                    /// account keys.
                    /// </summary>
                    public static readonly AccountInfo AccountInfo = Nodes.AccountInfo.GetDefault();
                    public static readonly AppAccountInfo AppAccountInfo = Nodes.AppAccountInfo.GetDefault();            
                }
            }

            public static class SPAConfiguration
            {
                public static readonly string Name = "SPAConfiguration";

                public static class AIC
                {
                    public static readonly string Name = "AIC";

                    public static class CollectConfiguration
                    {
                        public static readonly string Name = "CollectConfiguration";
                    }

                    public static class TimeoutConfiguration
                    {
                        public static readonly string Name = "TimeoutConfiguration";
                    }
                }

                public static class StateInTimeReporting
                {
                    public static readonly string Name = "StateInTimeReporting";

                    public static class CollectConfiguration
                    {
                        public static readonly string Name = "CollectConfiguration";
                    }

                    public static class TimeoutConfiguration
                    {
                        public static readonly string Name = "TimeoutConfiguration";
                    }

                    public static class DatabaseConfiguration
                    {
                        public static readonly string Name = "DatabaseConfiguration";
                        public static class BulkImportConfiguration
                        {
                            public static readonly string Name = "BulkImportConfiguration";
                        }

                        public static class DeadLockRetryConfiguration
                        {
                            public static readonly string Name = "DeadLockRetryConfiguration";

                            public static class ZeroSessionConfiguration
                            {
                                public static readonly string Name = "ZeroSessionConfiguration";
                            }

                            public static class HistoricalSessionConfiguration
                            {
                                public static readonly string Name = "HistoricalSessionConfiguration";
                            }
                        }
                    }
                }
            }

            public static class AIC
            {
                public static readonly string Name = "AIC";
                public static readonly string Enable = "AICEnable";
            }

            public static class StateInTimeReporting
            {
                public static readonly string Name = "StateInTimeReporting";
                public static readonly string Enabled = "Enabled";
            }
        }
    }

    /// <summary>
    /// Keeps one instance of T per closed generic type, created when that type is statically
    /// initialized. GetDefault hands back that same object on every call. The new() constraint
    /// requires a public parameterless constructor, so a class such as AccountInfo, whose
    /// constructor is protected, cannot be a T here.
    /// </summary>
    public class InstanceSettingsTemplate<T> where T : new()
    {
        private static readonly T defaultInstance = new T();

        public static T GetDefault()
        {
            return defaultInstance;
        }
    }
}
