/*
 * Classifies audit rows for system-level statements by the row's numeric action code and return
 * code. These cover audit settings, audit policies, database and system alteration, startup,
 * shutdown, flashback and rename. Action and object type are recomputed from Row on every call.
 * The path and detail overrides reuse them to choose which name to report. Audit and rename rows
 * get detail entries added or removed relative to the base builder.
 */
using System.Collections.Generic;
using q = global::ペルソナキトリマ.ムラコーヤキトリイチ;
using Ellavan.Cancellation.ActivityRecords;

namespace Ellavan.Cancellation.Oracle.Builders
{
    internal class SystemSettings : ActivityRecordsBuilder
    {
        /// <summary>
        /// Action codes matched against Row.Action. Any other code yields Undefined for both the
        /// action and the object type.
        /// </summary>
        internal const int AuditValueNum = 30;
        internal const int NoauditValueNum = 31;
        internal const int SystemAuditValueNum = 104;
        internal const int SystemNoauditValueNum = 105;
        internal const int AuditDefaultValueNum = 106;
        internal const int NoauditDefaultValueNum = 107;
        internal const int AlterDatabaseValueNum = 35;
        internal const int AlterSystemValueNum = 49;
        internal const int CreateAuditPolicyValueNum = 229;
        internal const int AlterAuditPolicyValueNum = 230;
        internal const int DropAuditPolicyValueNum = 231;
        internal const int ShutdownValueNum = 139;
        internal const int StartupValueNum = 138;
        internal const int FlashbackValueNum = 128;
        internal const int FlashbackDatabaseValueNum = 204;
        internal const int RenameValueNum = 28;
        /// <summary>
        /// Reported as the object path for Database-type rows and for alter-database rows without a
        /// container name.
        /// </summary>
        private readonly string connectionDefault;

        public SystemSettings(string server, string instance, bool connectionComplete, string connectionDefault)
            : base(server, instance, connectionComplete)
        {
            this.connectionDefault = connectionDefault;
        }

        internal override ActionType GetActionType()
        {
            // A return code of zero means success, and anything else picks the failure variant.
            // Most codes map to Modified. Only create policy, drop policy and rename differ.
            switch (Row.Action)
            {
                case RenameValueNum:
                    return ((Row.ReturnCode == 0) ? ActionType.Renamed : ActionType.FailedRename);
                case AuditValueNum:
                case NoauditValueNum:
                case AlterDatabaseValueNum:
                case AlterSystemValueNum:
                    return ((Row.ReturnCode == 0) ? ActionType.Modified : ActionType.FailedModify);
                case SystemAuditValueNum:
                case SystemNoauditValueNum:
                case AuditDefaultValueNum:
                case NoauditDefaultValueNum:
                    return ((Row.ReturnCode == 0) ? ActionType.Modified : ActionType.FailedModify);
                case FlashbackValueNum:
                case FlashbackDatabaseValueNum:
                    return ((Row.ReturnCode == 0) ? ActionType.Modified : ActionType.FailedModify);
                case StartupValueNum:
                case ShutdownValueNum:
                    return ((Row.ReturnCode == 0) ? ActionType.Modified : ActionType.FailedModify);
                case CreateAuditPolicyValueNum:
                    return ((Row.ReturnCode == 0) ? ActionType.Added : ActionType.FailedAdd);
                case AlterAuditPolicyValueNum:
                    return ((Row.ReturnCode == 0) ? ActionType.Modified : ActionType.FailedModify);
                case DropAuditPolicyValueNum:
                    return ((Row.ReturnCode == 0) ? ActionType.Removed : ActionType.FailedRemove);
            }
            return ActionType.Undefined;
        }

        internal override ObjectType GetObjectType()
        {
            // Rename yields NotAvailable while unknown codes yield Undefined, so the two cases
            // stay distinguishable.
            switch (Row.Action)
            {
                case RenameValueNum:
                    return ObjectType.NotAvailable;
                case AuditValueNum:
                case NoauditValueNum:
                case SystemAuditValueNum:
                case SystemNoauditValueNum:
                case AuditDefaultValueNum:
                case NoauditDefaultValueNum:
                case CreateAuditPolicyValueNum:
                case AlterAuditPolicyValueNum:
                case DropAuditPolicyValueNum:
                    return ObjectType.AuditPolicy;
                case AlterDatabaseValueNum:
                case AlterSystemValueNum:
                case FlashbackValueNum:
                case FlashbackDatabaseValueNum:
                case StartupValueNum:
                case ShutdownValueNum:
                    return ObjectType.Database;
            }
            return ObjectType.Undefined;
        }

        internal override string GetObjectPath()
        {
            // Resolved in order. An alter-database row (35) uses the container name when it is
            // present and not one specific value, and connectionDefault when it is empty. Any
            // Database-type row then uses connectionDefault, so alter database with that specific
            // container value also ends there. An audit-policy modify without a row name reports
            // its audit option through NotAvailableIfEmpty. Everything else uses the base path.
            // For example, alter system (49) reaches connectionDefault through the Database check.
            return (((Row.Action == AlterDatabaseValueNum)
                          &&
                          !ContainerNameValue.IsNullOrEmpty()
                          && !ContainerNameValue.Equals(q.dd(1696338689))
                          ? ContainerNameValue
                          : ((Row.Action == AlterDatabaseValueNum)
                          &&
                          ContainerNameValue.IsNullOrEmpty())
                             ? connectionDefault
                             : ((IsAuditSetting()
                                 ? connectionDefault
                                 : ((GetObjectType() == ObjectType.AuditPolicy)
                                    &&
                                    ((GetActionType() == ActionType.Modified) || (GetActionType() == ActionType.FailedModify))
                                    &&
                                    Row.Name.IsNullOrEmpty()
                                        ? NotAvailableIfEmpty(Row.AuditOption)
                                        : base.GetObjectPath())))));
        }

        /// <summary>
        /// True exactly for the six codes that GetObjectType maps to Database: alter database,
        /// alter system, both flashback codes, startup and shutdown.
        /// </summary>
        private bool IsAuditSetting()
        {
            return (GetObjectType() == ObjectType.Database);
        }

        internal override IDictionary<string, string> GetPropertiesAsDetails()
        {
            // Rename rows drop one base key. The four audit/noaudit codes add the statement id,
            // and add the audit option under the key built by GetType. An audit-policy modify
            // without a row name then removes that key again, because its audit option already
            // serves as the object path. All four audit/noaudit codes are AuditPolicy
            // modifications, so for them an empty Row.Name undoes the option just added.
            IDictionary<string, string> properties = base.GetPropertiesAsDetails();

            if (Row.Action == RenameValueNum)
            {
                if (properties.ContainsKey(q.dd(1696339757)))
                {
                    properties.Remove(q.dd(1696339757));
                }
            }

            if ((Row.Action == AuditValueNum) || (Row.Action == NoauditValueNum) || (Row.Action == SystemAuditValueNum) || (Row.Action == SystemNoauditValueNum))
            {
                long statementId = Row.StatementId;
                AddPropertieIfNotEmpty(statementId.ToString(), q.dd(1696338048), properties);
                AddPropertieIfNotEmpty(Row.AuditOption, GetType(), properties);
            }
            if ((GetObjectType() == ObjectType.AuditPolicy)
                &&
                ((GetActionType() == ActionType.Modified) || (GetActionType() == ActionType.FailedModify))
                &&
                (Row.Name.IsNullOrEmpty() && properties.ContainsKey(GetType())))
            {
                properties.Remove(GetType());
            }

            return properties;
        }

        internal override IDictionary<string, KeyValuePair<string, string>> GetDetails()
        {
            IDictionary<string, KeyValuePair<string, string>> details = base.GetDetails();

            // Rename rows report the old and new names as one pair under a single key.
            if (Row.Action == RenameValueNum)
            {
                details.Add(q.dd(1696341462), new KeyValuePair<string, string>(Row.Name, Row.NewName));
            }

            return details;
        }

        /// <summary>
        /// Hides object.GetType inside this class. The key is a fixed prefix plus one suffix for
        /// AuditValueNum and another suffix for every other code, including noaudit and the system
        /// audit codes.
        /// </summary>
        private new string GetType()
        {
            return q.dd(1696341027) + ((Row.Action == AuditValueNum) ? q.dd(1696341055) : q.dd(1696341038));
        }
    }
}
