/*
 * Sorts audit rows for view DDL into the shared activity-record outcomes. The row's action code
 * picks create or drop, and its return code picks success or failure. Every row is typed as a
 * view.
 */
using Ellavan.Cancellation.ActivityRecords;
using System;

namespace Ellavan.Cancellation.Oracle.Builders
{
    internal class Views : ActivityRecordsBuilder
    {
        internal Views(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        internal const int CreateViewValueNum = 21;
        internal const int DropViewValueNum = 22;

        internal override ActionType GetActionType()
        {
            switch (Row.Action)
            {
                case CreateViewValueNum: // Create view
                    // A return code of zero means success. Any other value, such as 942, gives the
                    // failed variant. Action codes other than 21 and 22 give Undefined.
                    return (Row.ReturnCode) == 0 ? ActionType.Added : ActionType.FailedAdd;
                case DropViewValueNum:   // Drop view
                    return (Row.ReturnCode) == 0 ? ActionType.Removed : ActionType.FailedRemove;
                default: // unexpecting action type
                    return ActionType.Undefined;
            }
        }

        internal override ObjectType GetObjectType()
        {
            return ObjectType.View;
        }
    }
}
