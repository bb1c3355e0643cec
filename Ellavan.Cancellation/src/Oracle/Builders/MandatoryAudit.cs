/*
 * Reports every row as a Modified AuditPolicy, without reading the action code or ReturnCode.
 */
using Ellavan.Cancellation.ActivityRecords;

namespace Ellavan.Cancellation.Oracle.Builders
{
    internal class MandatoryAudit : ActivityRecordsBuilder
    {
        internal override ActionType GetActionType()
        {
            return ActionType.Modified;
        }

        internal override ObjectType GetObjectType()
        {
            return ObjectType.AuditPolicy;
        }
    }
}
