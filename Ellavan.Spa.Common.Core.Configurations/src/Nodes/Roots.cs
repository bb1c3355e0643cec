/*
 * Names further top-level nodes beside \EllavanAuditor: licenses, DDC, license usage, product
 * license state, statuses, audit archive, commands and the audited-systems accounts cache.
 * Top-level names written here begin with a backslash. Three of them are taken from Constants in
 * Ellavan.Common.AuditCore.ConfigurationServer. Status and command records are described by
 * DataCollectionStatus, ItemStatuses and DataCollectionCommand. Their readonly instance fields
 * hold attribute names and are reached through the shared instance from
 * InstanceSettingsTemplate<T>.GetDefault.
 */
using Ellavan.Common.AuditCore.ConfigurationServer;

namespace Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes
{
    public static class LicensesRoot
    {
        public static readonly string Name = Constants.LicensesNodePath;
    }

    public static class DdcNode
    {
        public static readonly string Name = @"\DDC";
    }

    public static class LicenseUsageRoot
    {
        public static readonly string Name = Constants.LicenseUsagePath;
    }

    public static class ProductLicenseStateRoot
    {
        public static readonly string Name = Constants.ProductLicenseState;
    }

    public static class StatusesRoot
    {
        public static readonly string Name = @"\Statuses";

        public static class ManagedObjectsDataCollectionStatus
        {
            public static readonly string Name = "ManagedObjectsDataCollectionStatus";

            public static class AuditSystem
            {
                /// <summary>
                /// A key chain such as
                /// StatusesRoot.ManagedObjectsDataCollectionStatus.AuditSystem.Status.ItemStatuses.State
                /// passes through two shared default instances.
                /// </summary>
                public static readonly DataCollectionStatus Status = InstanceSettingsTemplate<DataCollectionStatus>.GetDefault();
            }
        }
    }

    public static class AuditArchiveRoot
    {
        public static readonly string Name = @"\AuditArchive";

        public static class LongTermStorage
        {
            public static readonly string Name = "LongTermStorage";

            public static class ActiveStorage
            {
                public static readonly string Name = "ActiveStorage";
                public static readonly string Account = "Account";
                public static readonly string Password = "Password";
            }
        }
    }

    public class DataCollectionStatus : InstanceSettingsTemplate<DataCollectionStatus>
    {
        public readonly string NodeType = "DataCollectionStatus";
        public readonly string Description = "Description";
        public readonly string State = "State";
        public readonly string LastState = "LastState";
        public readonly string StatusDateTime = "StatusDateTime";
        public readonly string LastDataCollectionTime = "LastDataCollectionTime";
        /// <summary>
        /// ItemStatuses repeats the State and LastState key text under its own "ItemStatuses" node
        /// name.
        /// </summary>
        public readonly ItemStatuses ItemStatuses = InstanceSettingsTemplate<ItemStatuses>.GetDefault();
    }

    public class ItemStatuses : InstanceSettingsTemplate<ItemStatuses>
    {
        public readonly string Name = "ItemStatuses";
        public readonly string State = "State";
        public readonly string LastState = "LastState";
    }

    public static class CommandsRoot
    {
        public static readonly string Name = @"\Commands";

        public static class ManagedObjectsDataCollectionCommand
        {
            public static readonly string Name = "ManagedObjectsDataCollectionCommand";

            public static class AuditSystem
            {
                public static readonly DataCollectionCommand Command = InstanceSettingsTemplate<DataCollectionCommand>.GetDefault();
            }
        }

        /// <summary>
        /// Declared inside CommandsRoot, so code elsewhere names it
        /// CommandsRoot.DataCollectionCommand, while DataCollectionStatus sits at namespace level.
        /// </summary>
        public class DataCollectionCommand : InstanceSettingsTemplate<DataCollectionCommand>
        {
            public readonly string NodeType = "DataCollectionCommand";
            public readonly string Command = "Command";
            public readonly string CommandDateTime = "CommandDateTime";
        }
    }

    public static class AccountsCache
    {
        public static readonly string Name = @"\AuditedSystemsAccountsCache";
        public static readonly string ChildrenType = "AuditedSystemNodeType";

        public static class Containers
        {
            /// <summary>
            /// This text matches Root.ManagedObjects.Name and ManagedObjects.Item.NodeType, but
            /// each is a separate literal, so changing one leaves the others as they are.
            /// </summary>
            public static readonly string Name = "ManagedObjects";
            public static readonly string ChildrenType = "ManagedObject";

            public static class Items
            {
                public static readonly string Name = "ScopeItems";
                public static readonly string Type = "ScopeItems";
            }
        }
    }

    public static class CacheItem
    {
        public static readonly string Type = "sharepoint_farm";
        /// <summary>
        /// Same text as AuditedSystems.CollectorNode.ScopeItems.Item.Value, held as its own
        /// literal.
        /// </summary>
        public static readonly string ItemValueAttribute = "audit_item_value";
        /// <summary>
        /// The same shared object as AuditedSystems.CollectorNode.ScopeItems.Item.AccountInfo.
        /// </summary>
        public static readonly AccountInfo AccountInfo = Nodes.AccountInfo.GetDefault();
    }
}
