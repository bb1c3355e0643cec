/*
 * Classifies Oracle directory audit rows. The Row's action code picks create or drop, a non-zero
 * ReturnCode turns each into its failed variant, and every row reports ObjectType.Directory.
 */
using Ellavan.Cancellation.ActivityRecords;

namespace Ellavan.Cancellation.Oracle.Builders
{
    internal class Directories : ActivityRecordsBuilder
    {
        internal Directories(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        internal const int CreateDirectoryValueNum = 157;
        internal const int DropDirectoryValueNum = 158;

        /// <summary>
        /// Any code other than the two directory constants gives Undefined whatever the ReturnCode.
        /// For example, Action 157 with ReturnCode 0 gives Added, and with ReturnCode 1 gives
        /// FailedAdd.
        /// </summary>
        internal override ActionType GetActionType()
        {
            switch (Row.Action)
            {
                case CreateDirectoryValueNum:
                    if (Row.ReturnCode != 0)
                    {
                        return ActionType.FailedAdd;
                    }
                    return ActionType.Added;
                case DropDirectoryValueNum:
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
        /// A row with a name uses the base path; a null or empty Name falls back to
        /// IoString.MANIFEST_RESOURCE_NAME instead.
        /// </summary>
        internal override string GetObjectPath()
        {
            if (!Row.Name.IsNullOrEmpty())
            {
                return base.GetObjectPath();
            }
            return IoString.MANIFEST_RESOURCE_NAME;
        }

        internal override ObjectType GetObjectType()
        {
            return ObjectType.Directory;
        }
    }
}
