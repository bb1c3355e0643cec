/*
 * Classifies table audit rows. The numeric action code picks added, modified or removed, a nonzero
 * return code picks the failed variant, and the object type is always Table.
 */
using Ellavan.Cancellation.ActivityRecords;
using q = global::ペルソナキトリマ.ムラコーヤキトリイチ;

namespace Ellavan.Cancellation.Oracle.Builders
{
    internal class Tables : ActivityRecordsBuilder
    {
        internal Tables(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        internal const int CreateTableValueNum = 1;
        internal const int AlterTableValueNum = 15;
        internal const int DropTableValueNum = 12;
        internal const int TruncateTableValueNum = 85;
        internal const int PurgeTableValueNum = 200;

        internal override ActionType GetActionType()
        {
            // Truncate and purge count as modifications, not removals: code 85 with return code 0
            // gives Modified. Unknown codes give Undefined, while GetObjectType still reports
            // Table.
            switch (Row.Action)
            {
                case CreateTableValueNum:
                    return ((Row.ReturnCode == 0) ? ActionType.Added : ActionType.FailedAdd);
                case AlterTableValueNum:
                case TruncateTableValueNum:
                case PurgeTableValueNum:
                    return ((Row.ReturnCode == 0) ? ActionType.Modified : ActionType.FailedModify);
                case DropTableValueNum:
                    return ((Row.ReturnCode == 0) ? ActionType.Removed : ActionType.FailedRemove);
            }
            return ActionType.Undefined;
        }

        internal override ObjectType GetObjectType()
        {
            return ObjectType.Table;
        }
    }
}
