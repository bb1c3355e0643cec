/*
 * Holds setting keys stored on nodes. Several constant names differ from their string values, such
 * as Who mapping to "Name", When to "Time" and ManagedObjectId to "ManagedObject", so always look
 * them up by constant.
 */
namespace Ellavan.ADA.Common.NodeHelpers
{
    public static class NodeSettingsNames
    {
        public const string CorrelationId = "CorrelationId";
        public const string Who = "Name";
        public const string When = "Time";
        public const string Where = "Where";
        public const string AuditSystem = "AuditSystem";
        public const string ManagedObjectDisplayName = "MoDisplayName";
        public const string ManagedObjectId = "ManagedObject";
        public const string AuditItemValue = "AuditItemValue";
        public const string AuditItemType = "AuditItemType";
        public const string NodeTime = "NodeTime";
        public const string IsMigration = "IsMigration";
    }
}
