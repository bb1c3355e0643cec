/*
 * Classifies materialized view audit rows. Create and drop codes become Added or Removed, or their
 * failed variants when ReturnCode is non-zero, and the object type is always MaterializedView.
 */
using Ellavan.Cancellation.ActivityRecords;

namespace Ellavan.Cancellation.Oracle.Builders
{
    internal class MaterializedView : ActivityRecordsBuilder
    {
        internal MaterializedView(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        internal const int CreateMaterializedViewValueNum = 74;
        internal const int DropMaterializedViewValueNum = 76;

        /// <summary>
        /// Only codes 74 and 76 are recognised. Any other code, such as 75, gives Undefined.
        /// </summary>
        internal override ActionType GetActionType()
        {
            switch (Row.Action)
            {
                case CreateMaterializedViewValueNum:
                    if (Row.ReturnCode != 0)
                    {
                        return ActionType.FailedAdd;
                    }
                    return ActionType.Added;
                case DropMaterializedViewValueNum:
                    if (Row.ReturnCode != 0)
                    {
                        return ActionType.FailedRemove;
                    }
                    return ActionType.Removed;
                default:
                    return ActionType.Undefined;
            }
        }

        internal override ObjectType GetObjectType()
        {
            return ObjectType.MaterializedView;
        }
    }
}
