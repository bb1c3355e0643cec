/*
 * Classifies profile audit rows into added, modified or removed Profile records, with failed
 * variants when ReturnCode is non-zero.
 */
using Ellavan.Cancellation.ActivityRecords;

namespace Ellavan.Cancellation.Oracle.Builders
{
    internal class Profiles : ActivityRecordsBuilder
    {
        internal Profiles(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        /// <summary>
        /// The alter code (67) is numerically above the drop code (66). The switch matches by
        /// constant, so the order does not affect the result.
        /// </summary>
        internal const int CreateProfileValueNum = 65;
        internal const int AlterProfileValueNum = 67;
        internal const int DropProfileValueNum = 66;

        /// <summary>
        /// For example, 66 with ReturnCode 0 gives Removed, and with a non-zero code gives
        /// FailedRemove. Unlisted codes give Undefined.
        /// </summary>
        internal override ActionType GetActionType()
        {
            switch (Row.Action)
            {
                case CreateProfileValueNum:
                    if (Row.ReturnCode != 0)
                    {
                        return ActionType.FailedAdd;
                    }
                    return ActionType.Added;
                case AlterProfileValueNum:
                    if (Row.ReturnCode != 0)
                    {
                        return ActionType.FailedModify;
                    }
                    return ActionType.Modified;
                case DropProfileValueNum:
                    if (Row.ReturnCode != 0)
                    {
                        return ActionType.FailedRemove;
                    }
                    return ActionType.Removed;
            }
            return ActionType.Undefined;
        }

        internal override ObjectType GetObjectType()
        {
            return ObjectType.Profile;
        }
    }
}
