/*
 * Classifies user audit rows. Create, alter and drop codes map to added, modified and removed, a
 * nonzero return code selects the failed variant, and the object type is always User.
 */
using Ellavan.Cancellation.ActivityRecords;

namespace Ellavan.Cancellation.Oracle.Builders
{
    internal class Users : ActivityRecordsBuilder
    {
        internal Users(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        internal const int CreateUserValueNum = 51;
        internal const int AlterUserValueNum = 43;
        internal const int DropUserValueNum = 53;

        internal override ActionType GetActionType()
        {
            // For example, code 53 with return code 0 yields Removed and with any other return
            // code FailedRemove. Codes other than the three give Undefined.
            switch (Row.Action)
            {
                case CreateUserValueNum:
                    return ((Row.ReturnCode == 0) ? ActionType.Added : ActionType.FailedAdd);
                case AlterUserValueNum:
                    return ((Row.ReturnCode == 0) ? ActionType.Modified : ActionType.FailedModify);
                case DropUserValueNum:
                    return ((Row.ReturnCode == 0) ? ActionType.Removed : ActionType.FailedRemove);
            }
            return ActionType.Undefined;
        }

        internal override ObjectType GetObjectType()
        {
            return ObjectType.User;
        }
    }
}
