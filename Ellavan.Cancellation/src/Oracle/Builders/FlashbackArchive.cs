/*
 * Classifies flashback archive audit rows. Create, alter and drop codes map to Added, Modified and
 * Removed, each replaced by its failed variant when ReturnCode is non-zero, and the object type is
 * always FlashbackArchive.
 */
using Ellavan.Cancellation.ActivityRecords;

namespace Ellavan.Cancellation.Oracle.Builders
{
    internal class FlashbackArchive : ActivityRecordsBuilder
    {
        internal FlashbackArchive(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        internal const int CreateFlashbackArchiveValueNum = 218;
        internal const int AlterFlashbackArchiveValueNum = 219;
        internal const int DropFlashbackArchiveValueNum = 220;

        /// <summary>
        /// Codes other than 218 to 220 fall out of the switch to Undefined. For example, 219 with
        /// ReturnCode 0 gives Modified and with a non-zero code gives FailedModify.
        /// </summary>
        internal override ActionType GetActionType()
        {
            switch (Row.Action)
            {
                case CreateFlashbackArchiveValueNum:
                    if (Row.ReturnCode != 0)
                    {
                        return ActionType.FailedAdd;
                    }
                    return ActionType.Added;
                case AlterFlashbackArchiveValueNum:
                    if (Row.ReturnCode != 0)
                    {
                        return ActionType.FailedModify;
                    }
                    return ActionType.Modified;
                case DropFlashbackArchiveValueNum:
                    if (Row.ReturnCode != 0)
                    {
                        return ActionType.FailedRemove;
                    }
                    return ActionType.Removed;
            }
            return ActionType.Undefined;
        }

        /// <summary>
        /// Constant result; the row is not read.
        /// </summary>
        internal override ObjectType GetObjectType()
        {
            return ObjectType.FlashbackArchive;
        }
    }
}
