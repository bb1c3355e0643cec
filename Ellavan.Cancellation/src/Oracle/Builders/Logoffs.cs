/*
 * Turns logoff audit rows into Logoff records for the instance and adds the client IP to the
 * details. Both logoff codes map to one action type, and ReturnCode is not consulted, so no failed
 * variant is produced.
 */
using System.Collections.Generic;
using Ellavan.Cancellation.ActivityRecords;

namespace Ellavan.Cancellation.Oracle.Builders
{
    using Column = Ellavan.AuditCore.Tools.DBTools.Oracle.AuditTable.Column;
    using Action = AuditCore.Tools.DBTools.Oracle.AuditTable.Action;

    internal class Logoffs : ActivityRecordsBuilder
    {
        internal Logoffs(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        internal const int LogoffValueNum = 101;
        internal const int LogoffByCleanupValueNum = 102;

        internal override ActionType GetActionType()
        {
            int action = Row.Action;
            // LogoffValueNum and LogoffByCleanupValueNum both map to the same Logoff action.
            if (action != LogoffValueNum && action != LogoffByCleanupValueNum)
            {
                return ActionType.Undefined;
            }
            return ActionType.Logoff;
        }

        /// <summary>
        /// Shares ObjectType.Logon with the Logons builder, so logons and logoffs are reported
        /// against the same object type.
        /// </summary>
        internal override ObjectType GetObjectType()
        {
            return ObjectType.Logon;
        }

        /// <summary>
        /// The path is the instance given to the constructor, not the row's name.
        /// </summary>
        internal override string GetObjectPath()
        {
            return Instance;
        }

        /// <summary>
        /// Base details are extended with the client IP under the Action.ClientIp key, only when
        /// Row.ClientIp is non-empty.
        /// </summary>
        internal override IDictionary<string, string> GetPropertiesAsDetails()
        {
            IDictionary<string, string> properties = base.GetPropertiesAsDetails();
            AddPropertieIfNotEmpty(Row.ClientIp, Action.ClientIp, properties);
            return properties;
        }
    }
}
