/*
 * Classifies role audit rows into added, modified or removed Role records, failed when ReturnCode
 * is non-zero. Set role rows take their path from Role or Name instead of the base path.
 */
using Ellavan.Cancellation.ActivityRecords;

namespace Ellavan.Cancellation.Oracle.Builders
{
    internal class Roles : ActivityRecordsBuilder
    {
        internal Roles(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        internal const int CreateRoleValueNum = 52;
        internal const int AlterRoleValueNum = 79;
        internal const int SetRoleValueNum = 55;
        internal const int DropRoleValueNum = 54;

        /// <summary>
        /// Set role (55) counts as a modification, like alter (79). For example, 55 with ReturnCode
        /// 0 gives Modified, and with a non-zero code gives FailedModify.
        /// </summary>
        internal override ActionType GetActionType()
        {
            switch (Row.Action)
            {
                case CreateRoleValueNum:
                    if (Row.ReturnCode != 0)
                    {
                        return ActionType.FailedAdd;
                    }
                    return ActionType.Added;
                case AlterRoleValueNum:
                case SetRoleValueNum:
                    if (Row.ReturnCode != 0)
                    {
                        return ActionType.FailedModify;
                    }
                    return ActionType.Modified;
                case DropRoleValueNum:
                    if (Row.ReturnCode != 0)
                    {
                        return ActionType.FailedRemove;
                    }
                    return ActionType.Removed;
                default:
                    return ActionType.Undefined;
            }
        }

        /// <summary>
        /// For set role only, a non-empty Row.Role is returned, else a non-empty Row.Name. When
        /// both are empty, and for every other code, the base path is used.
        /// </summary>
        internal override string GetObjectPath()
        {
            if (Row.Action == SetRoleValueNum)
            {
                if (!string.IsNullOrEmpty(Row.Role))
                {
                    return Row.Role;
                }
                if (!string.IsNullOrEmpty(Row.Name))
                {
                    return Row.Name;
                }
            }
            return base.GetObjectPath();
        }

        internal override ObjectType GetObjectType()
        {
            return ObjectType.Role;
        }
    }
}
