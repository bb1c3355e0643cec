/*
 * Builds activity records for RMAN operations, classified by the operation text instead of the
 * action code. Creates and spfile validation count as modifications, other validations as reads,
 * and delete as a removal, each failed when ReturnCode is non-zero. The path joins the device and
 * object type. The operation text and the RMAN session identifiers are added to the record's
 * details and properties.
 */
using System.Collections.Generic;
using Ellavan.Cancellation.ActivityRecords;

namespace Ellavan.Cancellation.Oracle.Builders
{
    using Column = Ellavan.AuditCore.Tools.DBTools.Oracle.AuditTable.Column;
    using Action = AuditCore.Tools.DBTools.Oracle.AuditTable.Action;

    internal class RMAN : ActivityRecordsBuilder
    {
        internal RMAN(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        internal const int RMANActionValueNum = 47;

        /// <summary>
        /// The operation is uppercased with ToUpperInvariant first, so "validate backupset"
        /// matches. The text must equal a listed phrase exactly, and any other text gives
        /// Undefined. "VALIDATE SPFILE" is grouped with the creates and yields Modified, not Read.
        /// </summary>
        internal override ActionType GetActionType()
        {
            string item = Row.RmanOperation.ToUpperInvariant();
            switch (item)
            {
                case "CREATE DISKGROUP":
                case "CREATE":
                case "CREATE COPY":
                case "CREATE COPY OF DATABASE":
                case "VALIDATE SPFILE":
                    if (Row.ReturnCode != 0)
                    {
                        return ActionType.FailedModify;
                    }
                    return ActionType.Modified;
                case "VALIDATE":
                case "VALIDATE BACKUPSET":
                case "VALIDATE BACKUPPIECE":
                    if (Row.ReturnCode != 0)
                    {
                        return ActionType.FailedRead;
                    }
                    return ActionType.Read;
                case "DELETE":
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
        /// The device comparison is case-sensitive. Exactly "DISK" gives the object type alone,
        /// while any other device, including "disk", gives device@objecttype; for example, device
        /// "X" and object "Y" give "X@Y".
        /// </summary>
        internal override string GetObjectPath()
        {
            if (Row.RmanDeviceType.Equals("DISK"))
            {
                return Row.RmanObjectType;
            }
            return Row.RmanDeviceType + '@' + Row.RmanObjectType;
        }

        internal override ObjectType GetObjectType()
        {
            return ObjectType.RMAN;
        }

        /// <summary>
        /// The operation is added to the details as recorded, not uppercased, and only when
        /// non-empty.
        /// </summary>
        internal override IDictionary<string, string> GetPropertiesAsDetails()
        {
            IDictionary<string, string> properties = base.GetPropertiesAsDetails();
            AddPropertieIfNotEmpty(Row.RmanOperation, Action.RmanOperation, properties);
            return properties;
        }

        /// <summary>
        /// The session id and session stamp go to the general properties, each only when non-empty.
        /// </summary>
        internal override IDictionary<string, string> GetProperties()
        {
            IDictionary<string, string> properties = base.GetProperties();
            AddPropertieIfNotEmpty(Row.RmanSessionId, Action.RmanSessionId, properties);
            AddPropertieIfNotEmpty(Row.RmanSessionStamp, Action.RmanSessionStamp, properties);
            return properties;
        }
    }
}
