// Lost class of Ellavan.Cancellation, written from its callers (OracleAuditSettingsManager,
// UnifiedAuditSettingsVisitor): the queries that read the server's audit settings and audit-trail
// cleanups. The callers fill the {n} places with string.Format.
using System.Collections.Generic;

namespace Ellavan.Cancellation.Oracle
{
    internal static class Queries
    {
        /// <summary>The audit_trail parameter (NONE, DB, DB, EXTENDED, XML, ...).</summary>
        internal const string UNIFIED_POLICY_AUDITING = "SELECT VALUE FROM V$PARAMETER WHERE NAME = 'audit_trail'";

        /// <summary>TRUE when SYS operations are audited to the old audit trail.</summary>
        internal const string OLD_POLICY_AUDITING = "SELECT VALUE FROM V$PARAMETER WHERE NAME = 'audit_sys_operations'";

        /// <summary>TRUE when the database runs in pure unified auditing mode.</summary>
        internal const string UNIFIED_AUDIT_OPTIONS = "SELECT VALUE FROM V$OPTION WHERE PARAMETER = 'Unified Auditing'";

        /// <summary>{0}: the cleanup time as a UTC timestamp (DATEAFTER_12_2 or DATEAFTER_PRE_12_2).</summary>
        internal const string EXISTING_CLEANUP_EVENTS = "SELECT {0} FROM DBA_AUDIT_MGMT_CLEAN_EVENTS WHERE AUDIT_TRAIL = 'UNIFIED AUDIT TRAIL' ORDER BY CLEANUP_TIME";

        internal const string DATEAFTER_12_2 = "SYS_EXTRACT_UTC(CLEANUP_TIME)";

        internal const string DATEAFTER_PRE_12_2 = "CAST(CLEANUP_TIME AS TIMESTAMP)";

        internal const string FGA_CLEANUP_EVENT = "SELECT SYS_EXTRACT_UTC(CLEANUP_TIME) FROM DBA_AUDIT_MGMT_CLEAN_EVENTS WHERE AUDIT_TRAIL IN ('STANDARD AUDIT TRAIL', 'FGA AUDIT TRAIL') ORDER BY CLEANUP_TIME";

        // Rows of the unified-option queries: option, policy, object or option type, and how the option is
        // enabled (BY ACCESS = success and failure, WHENEVER [NOT] SUCCESSFUL, NO AUDIT).
        private const string EnabledOption =
            "CASE WHEN E.POLICY_NAME IS NULL THEN 'NO AUDIT' WHEN E.SUCCESS = 'YES' AND E.FAILURE = 'YES' THEN 'BY ACCESS' " +
            "WHEN E.SUCCESS = 'YES' THEN 'WHENEVER SUCCESSFUL' ELSE 'WHENEVER NOT SUCCESSFUL' END";

        private static readonly Dictionary<string, string> Named = new Dictionary<string, string>
        {
            // {0}: option names joined with "','".
            ["GetNoSensitiveDataAuditingQueryForDb19"] =
                "SELECT P.AUDIT_OPTION, P.POLICY_NAME, P.AUDIT_OPTION_TYPE, " + EnabledOption +
                " FROM AUDIT_UNIFIED_POLICIES P LEFT JOIN AUDIT_UNIFIED_ENABLED_POLICIES E ON E.POLICY_NAME = P.POLICY_NAME AND E.ENTITY_NAME = 'ALL USERS'" +
                " WHERE P.AUDIT_OPTION IN ('{0}') AND P.OBJECT_SCHEMA = 'NONE'",
            ["GetNoSensitiveDataAuditingQueryForPre19Db"] =
                "SELECT P.AUDIT_OPTION, P.POLICY_NAME, P.AUDIT_OPTION_TYPE, " + EnabledOption +
                " FROM AUDIT_UNIFIED_POLICIES P LEFT JOIN AUDIT_UNIFIED_ENABLED_POLICIES E ON E.POLICY_NAME = P.POLICY_NAME AND E.USER_NAME = 'ALL USERS'" +
                " WHERE P.AUDIT_OPTION IN ('{0}') AND P.OBJECT_SCHEMA = 'NONE'",
            // {0}: option names joined with "','", {1}: schema, {2}: object name.
            ["GetNoObjectAuditingQueryForDb19"] =
                "SELECT P.AUDIT_OPTION, P.POLICY_NAME, P.OBJECT_NAME, " + EnabledOption +
                " FROM AUDIT_UNIFIED_POLICIES P LEFT JOIN AUDIT_UNIFIED_ENABLED_POLICIES E ON E.POLICY_NAME = P.POLICY_NAME AND E.ENTITY_NAME = 'ALL USERS'" +
                " WHERE P.AUDIT_OPTION IN ('{0}') AND P.OBJECT_SCHEMA = '{1}' AND P.OBJECT_NAME = '{2}'",
            ["GetNoObjectAuditingQueryForPre19Db"] =
                "SELECT P.AUDIT_OPTION, P.POLICY_NAME, P.OBJECT_NAME, " + EnabledOption +
                " FROM AUDIT_UNIFIED_POLICIES P LEFT JOIN AUDIT_UNIFIED_ENABLED_POLICIES E ON E.POLICY_NAME = P.POLICY_NAME AND E.USER_NAME = 'ALL USERS'" +
                " WHERE P.AUDIT_OPTION IN ('{0}') AND P.OBJECT_SCHEMA = '{1}' AND P.OBJECT_NAME = '{2}'",
            // {0}: the audit option whose statements are listed.
            ["GetConfigureAuditOption"] =
                "SELECT P.AUDIT_OPTION, P.POLICY_NAME, P.AUDIT_OPTION_TYPE, " + EnabledOption +
                " FROM AUDIT_UNIFIED_POLICIES P LEFT JOIN AUDIT_UNIFIED_ENABLED_POLICIES E ON E.POLICY_NAME = P.POLICY_NAME" +
                " WHERE P.POLICY_NAME = '{0}'",
        };

        internal static string Get(string name)
        {
            return Named[name];
        }
    }
}
