/*
 * Classifies data manipulation audit rows: insert, delete, update-like statements and select map
 * to Added, Removed, Modified and Read. Each has a failed variant when ReturnCode is non-zero. All
 * six recognised codes report ObjectType.Data, and any other code gives Undefined for both action
 * and object type.
 */
using Ellavan.Cancellation.ActivityRecords;

namespace Ellavan.Cancellation.Oracle.Builders
{
    internal class SensitiveDataAudit : ActivityRecordsBuilder
    {
        internal SensitiveDataAudit(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        internal const int InsertValueNum = 2;
        internal const int SelectValueNum = 3;
        internal const int UpdateValueNum = 6;
        internal const int DeleteValueNum = 7;
        internal const int MergeValueNum = 189;
        internal const int FlashbackTableValueNum = 205;

        /// <summary>
        /// Merge and flashback table are grouped with update as modifications. For example, 189
        /// with ReturnCode 0 gives Modified, and with a non-zero code gives FailedModify.
        /// </summary>
        internal override ActionType GetActionType()
        {
            switch (Row.Action)
            {
                case InsertValueNum:
                    if (Row.ReturnCode != 0)
                    {
                        return ActionType.FailedAdd;
                    }
                    return ActionType.Added;
                case DeleteValueNum:
                    if (Row.ReturnCode != 0)
                    {
                        return ActionType.FailedRemove;
                    }
                    return ActionType.Removed;
                case UpdateValueNum:
                case MergeValueNum:
                case FlashbackTableValueNum:
                    if (Row.ReturnCode != 0)
                    {
                        return ActionType.FailedModify;
                    }
                    return ActionType.Modified;
                case SelectValueNum:
                    if (Row.ReturnCode != 0)
                    {
                        return ActionType.FailedRead;
                    }
                    return ActionType.Read;
                default:
                    return ActionType.Undefined;
            }
        }

        /// <summary>
        /// ReturnCode is not read here. Both switches list the same six codes, so a code added to
        /// one needs adding to the other.
        /// </summary>
        internal override ObjectType GetObjectType()
        {
            switch (Row.Action)
            {
                case InsertValueNum:
                case SelectValueNum:
                case UpdateValueNum:
                case DeleteValueNum:
                case MergeValueNum:
                case FlashbackTableValueNum:
                    return ObjectType.Data;
                default:
                    return ObjectType.Undefined;
            }
        }
    }
}
