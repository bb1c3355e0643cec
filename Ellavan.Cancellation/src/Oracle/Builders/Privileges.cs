/*
 * Builds activity records for three kinds of grant and revoke audit rows: object privileges,
 * system privileges and roles. Each grant or revoke counts as a modification, failed when
 * ReturnCode is non-zero. GetObjectType picks the object type from the action and from which of
 * Name and Role are set, and GetObjectPath branches on that result. For object grants,
 * GetPrivilege decodes a position-coded string taken from Row.ObjectPrivileges by
 * GetObjectPrivileges, turning each set position into an ObjectPrivilegesEnum name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ellavan.Cancellation.ActivityRecords;
using Ellavan.Cancellation.Oracle.Enums;

namespace Ellavan.Cancellation.Oracle.Builders
{
    using Column = AuditCore.Tools.DBTools.Oracle.AuditTable.Column;
    using ProductConstants = AuditCore.Tools.General.ProductConstants;
    using Action = AuditCore.Tools.DBTools.Oracle.AuditTable.Action;
    using ActionType = ActivityRecords.ActionType;
    using ObjectType = ActivityRecords.ObjectType;

    internal class Privileges : ActivityRecordsBuilder
    {
        /// <summary>
        /// Used as the object path for Database rows when the container value is empty or equals
        /// "Server".
        /// </summary>
        private readonly string databaseName;

        internal const int GrantObjectValueNum = 17;
        internal const int RevokeObjectValueNum = 18;
        internal const int GrantSystemValueNum = 108;
        internal const int RevokeSystemValueNum = 109;
        internal const int GrantRoleValueNum = 114;
        internal const int RevokeRoleValueNum = 115;

        /// <summary>
        /// The base receives instanceName, server and isAudited; databaseName is kept for
        /// GetObjectPath.
        /// </summary>
        public Privileges(string instanceName, string databaseName, bool isAudited, string server)
            : base(instanceName, server, isAudited)
        {
            this.databaseName = databaseName;
        }

        /// <summary>
        /// All six codes share one outcome: ReturnCode 0 gives Modified and anything else gives
        /// FailedModify. Other codes give Undefined.
        /// </summary>
        internal override ActionType GetActionType()
        {
            switch (Row.Action)
            {
                case GrantObjectValueNum:
                case RevokeObjectValueNum:
                case GrantSystemValueNum:
                case RevokeSystemValueNum:
                case GrantRoleValueNum:
                case RevokeRoleValueNum:
                    if (Row.ReturnCode != 0)
                    {
                        return ActionType.FailedModify;
                    }
                    return ActionType.Modified;
            }
            return ActionType.Undefined;
        }

        /// <summary>
        /// For object grants and revokes, an empty Name gives Database and a Name with a Role also
        /// gives Database. Only a non-empty Name with an empty Role gives NotAvailable. System and
        /// role grants are always Database.
        /// </summary>
        internal override ObjectType GetObjectType()
        {
            switch (Row.Action)
            {
                case GrantObjectValueNum:
                case RevokeObjectValueNum:
                    if (string.IsNullOrEmpty(Row.Name))
                    {
                        return ObjectType.Database;
                    }
                    if (!string.IsNullOrEmpty(Row.Role))
                    {
                        return ObjectType.Database;
                    }
                    return ObjectType.NotAvailable;
                case GrantSystemValueNum:
                case RevokeSystemValueNum:
                case GrantRoleValueNum:
                case RevokeRoleValueNum:
                    return ObjectType.Database;
            }
            return ObjectType.Undefined;
        }

        /// <summary>
        /// Details start from the base set plus the statement id, and later steps replace keys the
        /// base may have added.
        /// </summary>
        internal override IDictionary<string, string> GetPropertiesAsDetails()
        {
            IDictionary<string, string> properties = base.GetPropertiesAsDetails();
            AddPropertieIfNotEmpty(Row.StatementId.ToString(), Action.CausingStatementId, properties);
            if (Row.Action == GrantObjectValueNum || Row.Action == RevokeObjectValueNum)
            {
                // GetSystemPrivilege prefers Row.SystemPrivileges and falls back to the decoded
                // object privileges, so PrivilegeWasGrantedOrRevoked gets a value from either
                // source.
                AddPropertieIfNotEmpty(GetSystemPrivilege(), Action.PrivilegeWasGrantedOrRevoked, properties);
                // The decoded list gets its own ObjectPrivileges entry only when SystemPrivileges
                // was used above. When SystemPrivileges is empty, the decoded list is already the
                // value above.
                if (!string.IsNullOrEmpty(Row.SystemPrivileges))
                {
                    AddPropertieIfNotEmpty(GetPrivilege(), Action.ObjectPrivileges, properties);
                }
                // With a role present, any base entry under Column.SystemPrivileges is removed
                // before the role is added.
                if (!string.IsNullOrEmpty(Row.Role))
                {
                    if (properties.ContainsKey(Column.SystemPrivileges))
                    {
                        properties.Remove(Column.SystemPrivileges);
                    }
                    AddPropertieIfNotEmpty(Row.Role, Action.Role, properties);
                }
                // A base TargetUser entry, if present, is swapped for one under Action.TargetUser;
                // a row without that base entry gets none.
                if (properties.ContainsKey(Column.TargetUser))
                {
                    properties.Remove(Column.TargetUser);
                    AddPropertieIfNotEmpty(Row.TargetUser, Action.TargetUser, properties);
                }
                AddPropertieIfNotEmpty(Row.PrivOption, Action.WithGrantOption, properties);
            }
            if (Row.Action == GrantSystemValueNum || Row.Action == RevokeSystemValueNum)
            {
                AddPropertieIfNotEmpty(Row.SystemPrivileges, Action.PrivilegeWasGrantedOrRevoked, properties);
                if (properties.ContainsKey(Column.TargetUser))
                {
                    properties.Remove(Column.TargetUser);
                    AddPropertieIfNotEmpty(Row.TargetUser, Action.TargetUser, properties);
                }
            }
            // Standard audit trail rows take the role from Row.Role; rows from other sources take
            // it from Row.Name.
            if (Row.Action == GrantRoleValueNum || Row.Action == RevokeRoleValueNum)
            {
                AddPropertieIfNotEmpty(Row.AuditSource.Equals(ProductConstants.StandardAuditTrail) ? Row.Role : Row.Name, Action.Role, properties);
            }
            return properties;
        }

        /// <summary>
        /// The checks run in order. A Database row with an empty container gives databaseName, and
        /// a non-Database row (NotAvailable or Undefined) gives the base path. Otherwise a
        /// container value other than "Server" is returned, for example "PDB1" gives "PDB1", and
        /// "Server" gives databaseName.
        /// </summary>
        internal override string GetObjectPath()
        {
            if (GetObjectType() == ObjectType.Database && string.IsNullOrEmpty(ContainerNameValue))
            {
                return databaseName;
            }
            if (GetObjectType() != ObjectType.Database)
            {
                return base.GetObjectPath();
            }
            if (!ContainerNameValue.Equals("Server"))
            {
                return ContainerNameValue;
            }
            return databaseName;
        }

        /// <summary>
        /// Two whole-string values return early: RoleToUserValue gives an empty string, and
        /// SystemPrivilegeToPublicValue gives PublicLower. Otherwise each character position is a
        /// privilege slot, and any character other than '-' at position i appends the name of
        /// ObjectPrivilegesEnum value i. For example, "A-B" gives the names of values 0 and 2
        /// joined by ", ".
        /// </summary>
        private string GetPrivilege()
        {
            if (Row.ObjectPrivileges.Equals(Action.RoleToUserValue))
            {
                return string.Empty;
            }
            if (Row.ObjectPrivileges.Equals(Action.SystemPrivilegeToPublicValue))
            {
                return Action.PublicLower;
            }
            StringBuilder result = new StringBuilder();
            int privilegeIndex = 0;
            string objectPrivileges = GetObjectPrivileges();
            for (int i = 0; i < objectPrivileges.Length; i++)
            {
                if (objectPrivileges[i] != '-')
                {
                    if (result.Length != 0)
                    {
                        result.Append(", ");
                    }
                    // Only slots 0 through 12 are named from the enum; later positions are counted
                    // but add no name.
                    if (privilegeIndex <= 12)
                    {
                        result.Append((ObjectPrivilegesEnum)privilegeIndex);
                    }
                }
                privilegeIndex++;
            }
            return result.ToString();
        }

        /// <summary>
        /// Finds the first ordinal match of ObjectPrivilegeStatementIndicator and returns the text
        /// from one character past where that match begins. Without a match, the whole string is
        /// returned.
        /// </summary>
        private string GetObjectPrivileges()
        {
            int indicatorIndex = Row.ObjectPrivileges.IndexOf(Action.ObjectPrivilegeStatementIndicator, StringComparison.Ordinal);
            if (indicatorIndex == -1)
            {
                return Row.ObjectPrivileges;
            }
            return Row.ObjectPrivileges.Substring(indicatorIndex + 1);
        }

        /// <summary>
        /// A non-empty SystemPrivileges wins; otherwise the decoded object privilege list is
        /// returned.
        /// </summary>
        private string GetSystemPrivilege()
        {
            if (!string.IsNullOrEmpty(Row.SystemPrivileges))
            {
                return Row.SystemPrivileges;
            }
            return GetPrivilege();
        }
    }
}
