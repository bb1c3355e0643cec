// Part of Ellavan.AuditCore, the product's core, missing from the tree and written from its callers
// (the Oracle collector, 136): the names under which an Oracle audit row's columns and actions are
// shown in an activity record, and the flag values of the privilege columns.
namespace Ellavan.AuditCore.Tools.DBTools.Oracle
{
    public static class AuditTable
    {
        public static class Column
        {
            public const string AuditSource = "Audit Source";
            public const string SessionId = "Session ID";
            public const string Scn = "SCN";
            public const string DbId = "Database ID";
            public const string UnifiedPolicies = "Unified Audit Policies";
            public const string FgaPolicies = "FGA Policy";
            public const string SqlText = "SQL Text";
            public const string DbUser = "Database User";
            public const string ProxyUser = "Proxy User";
            public const string ClientProgram = "Client Program";
            public const string ClientId = "Client ID";
            public const string DbHostName = "Database Host";
            public const string PrivilegeUsed = "Privilege Used";
            public const string SystemPrivileges = "System Privileges";
            public const string TargetUser = "Target User";
            public const string CommentText = "Comment";
        }

        public static class Action
        {
            public const string ClientIp = "Client IP";
            public const string CausingStatementId = "Causing Statement ID";
            public const string ObjectPrivileges = "Object Privileges";
            public const string PrivilegeWasGrantedOrRevoked = "Privilege";
            public const string Role = "Role";
            public const string TargetUser = "Grantee";
            public const string WithGrantOption = "With Grant Option";
            public const string RmanOperation = "RMAN Operation";
            public const string RmanSessionId = "RMAN Session ID";
            public const string RmanSessionStamp = "RMAN Session Stamp";

            /// <summary>OBJ$PRIVILEGES of a role granted to a user: no object privilege.</summary>
            public const string RoleToUserValue = "-";
            /// <summary>OBJ$PRIVILEGES of a system privilege granted to PUBLIC.</summary>
            public const string SystemPrivilegeToPublicValue = "PUBLIC";
            public const string PublicLower = "public";
            /// <summary>Separates a statement prefix from the privilege flags in OBJ$PRIVILEGES.</summary>
            public const string ObjectPrivilegeStatementIndicator = ":";
        }
    }
}
