/*
 * Classifies logon audit rows by return code and also accepts the two logoff codes. All of these
 * rows report ObjectType.Logon with the instance as the path, and the client IP is added to the
 * details.
 */
using System.Collections.Generic;
using Ellavan.Cancellation.ActivityRecords;

namespace Ellavan.Cancellation.Oracle.Builders
{
    using Column = Ellavan.AuditCore.Tools.DBTools.Oracle.AuditTable.Column;
    using Action = AuditCore.Tools.DBTools.Oracle.AuditTable.Action;

    internal class Logons : ActivityRecordsBuilder
    {
        internal Logons(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        internal const string ClientIpColumnName = "Client IP";
        internal const int LogonValueNum = 100;

        /// <summary>
        /// Only the logon code checks ReturnCode: 100 with ReturnCode 0 gives SuccessfulLogon, and
        /// with a non-zero code gives FailedLogon. Codes 101 and 102, the same values as the logoff
        /// constants in Logoffs, return Logoff whatever the ReturnCode.
        /// </summary>
        internal override ActionType GetActionType()
        {
            switch (Row.Action)
            {
                case LogonValueNum:
                    if (Row.ReturnCode != 0)
                    {
                        return ActionType.FailedLogon;
                    }
                    return ActionType.SuccessfulLogon;

                case 101:
                case 102:
                    return ActionType.Logoff;
            }
            return ActionType.Undefined;
        }

        internal override ObjectType GetObjectType()
        {
            return ObjectType.Logon;
        }

        /// <summary>
        /// Every row uses the instance as its path, whatever the action or name.
        /// </summary>
        internal override string GetObjectPath()
        {
            return Instance;
        }

        /// <summary>
        /// The client IP is appended after the base properties, and only when it is non-empty.
        /// </summary>
        internal override IDictionary<string, string> GetPropertiesAsDetails()
        {
            IDictionary<string, string> properties = base.GetPropertiesAsDetails();
            AddPropertieIfNotEmpty(Row.ClientIp, Action.ClientIp, properties);
            return properties;
        }
    }
}
