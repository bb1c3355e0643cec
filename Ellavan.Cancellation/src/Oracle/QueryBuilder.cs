/*
 * Builds the text and parameter-name list of an audit-trail SELECT statement for an Oracle source.
 * The constructor stores the column lists, the retrieval objects and a start time given as a
 * Windows file time. GetAuditQuery runs a QueryRestrictionsVisitor over every retrieval object. It
 * then joins the chosen column list, a TO_TIMESTAMP literal for the start time, any restriction
 * text the visitor gathered, and an ORDER BY on EXTENDED_TIMESTAMP. The column-name constants also
 * serve as the query's parameters, handed out in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Cancellation.Oracle.Knowledge;
using Ellavan.Cancellation.Oracle.Visitors;

namespace Ellavan.Cancellation.Oracle
{
    internal class QueryBuilder
    {
        /// <summary>
        /// Audit-trail column names. GetParameters yields them in declaration order, with a quoted
        /// 'legacy' literal inserted right after AUDIT_SOURCE.
        /// </summary>
        internal const string AuditSourceColumnName = "AUDIT_SOURCE";
        internal const string AuditTypeColumnName = "AUDIT_TYPE";
        internal const string SessionIdColumnName = "SESSIONID";
        internal const string ExtendedTimeStampColumnName = "EXTENDED_TIMESTAMP";
        internal const string UserNameColumnName = "USERNAME";
        internal const string OsUserNameColumnName = "OS_USERNAME";
        internal const string UserHostColumnName = "USERHOST";
        internal const string CommentTextColumnName = "COMMENT_TEXT";
        internal const string ProxyUserColumnName = "PROXY_USER";
        internal const string NewOwnerColumnName = "NEW_OWNER";
        internal const string ObjectSchemaColumnName = "OBJ_SCHEMA";
        internal const string ObjectNameColumnName = "OBJ_NAME";
        internal const string NewObjectNameColumnName = "NEW_NAME";
        internal const string ActionNameColumnName = "ACTION_NAME";
        internal const string ActionColumnName = "ACTION_ID";
        internal const string ReturnCodeColumnName = "RETURNCODE";
        internal const string ScnColumnName = "SCN";
        internal const string SqlTextColumnName = "SQL_TEXT";
        internal const string PrivUsedColumnName = "PRIV_USED";
        internal const string DbIdColumnName = "DBID";
        internal const string TargetUserColumnName = "TARGET_USER";
        internal const string UnifiedPoliciesColumnName = "UNIFIED_POLICIES";
        internal const string FgaPoliciesColumnName = "FGA_POLICIES";

        internal const string ClientProgramNameColumnName = "CLIENT_PROGRAM_NAME";
        internal const string ClientIdColumnName = "CLIENT_ID";
        internal const string ClientIpColumnName = "CLIENT_IP";

        internal const string ExcludedUserColumnName = "EXCLUDED_USER";
        internal const string ExcludedSchemaColumnName = "EXCLUDED_SCHEMA";
        internal const string ExcludedObjectColumnName = "EXCLUDED_OBJECT";

        internal const string AuditOptionColumnName = "AUDIT_OPTION";
        internal const string ObjectPrivilegesColumnName = "OBJECT_PRIVILEGES";
        internal const string SystemPrivilegesColumnName = "SYSTEM_PRIVILEGE";
        internal const string RmanSessionIdColumnName = "RMAN_SESSION_RECID";
        internal const string RmanSessionStampColumnName = "RMAN_SESSION_STAMP";
        internal const string RmanOperationColumnName = "RMAN_OPERATION";
        internal const string RmanObjectTypeColumnName = "RMAN_OBJECT_TYPE";
        internal const string RmanDeviceTypeColumnName = "RMAN_DEVICE_TYPE";
        internal const string DatapumpTextParametersColumnName = "DP_TEXT_PARAMETERS1";
        internal const string DatapumpBoolParametersColumnName = "DP_BOOLEAN_PARAMETERS1";
        internal const string DirectPathNumColumnsLoadedColumnName = "DIRECT_PATH_NUM_COLUMNS_LOADED";

        internal const string DbHostNameColumnName = "DB_HOST_NAME";

        internal const string StatementIdColumnName = "STATEMENT_ID";
        internal const string PrivOptionColumnName = "PRIV_OPTION";
        internal const string RoleColumnName = "ROLE";

        /// <summary>
        /// Enumerated again on every GetAuditQuery call, so a lazily built sequence is re-run each
        /// time.
        /// </summary>
        private readonly IEnumerable<OracleAuditObject> _objects;
        private readonly IEnumerable<string> _unifiedAuditTrailColumns;
        /// <summary>
        /// Start of the search as a UTC Windows file time, in the form DateTime.FromFileTimeUtc
        /// reads.
        /// </summary>
        private readonly long _searchStartTimeFileTime;
        private readonly IEnumerable<string> _userDefinedFields;

        internal QueryBuilder(IEnumerable<string> tableColumns, 
            IEnumerable<string> userDefinedFields,
            IEnumerable<OracleAuditObject> retrievalQueries,
            long searchStartTimeFileTime)
        {
            _unifiedAuditTrailColumns = tableColumns;
            _userDefinedFields = userDefinedFields;
            _objects = retrievalQueries;
            _searchStartTimeFileTime = searchStartTimeFileTime;
        }

        /// <summary>
        /// Every retrieval object must be visited first, because the visitor can only say whether
        /// restrictions exist once all of them have been seen. The result is an outer SELECT of the
        /// comma-joined columns followed by a SELECT block holding the start-time expression, the
        /// restriction text when there is any, and the ORDER BY. With no restrictions, that block
        /// holds only the start time and the ordering.
        /// </summary>
        internal Query GetAuditQuery(bool useLegacyAudit)
        {
            var visitor = new QueryRestrictionsVisitor();
            foreach (var retrievalObject in _objects)
            {
                retrievalObject.AcceptVisitor(visitor);
            }

            var query = visitor.HasRestrictions()
                ? "SELECT\r\n" + GetSearchStartTime() + "\r\n" + visitor.GetResultRestrictions() + "\r\n" + GetOrderByQuery()
                : "SELECT\r\n" + GetSearchStartTime() + "\r\n" + GetOrderByQuery();

            // Columns are joined with a bare comma, so columns A and B become "A,B". The parameter
            // list does not depend on useLegacyAudit.
            return new Query("SELECT\r\n" + string.Join(",", GetColumns(useLegacyAudit)) + "\r\n" + query, GetParameters());
        }

        private static string GetOrderByQuery()
        {
            return "\r\nORDER BY\r\nEXTENDED_TIMESTAMP";
        }

        /// <summary>
        /// Legacy audit reads the table columns plus the user-defined fields; unified audit reads
        /// the table columns alone.
        /// </summary>
        private string[] GetColumns(bool useLegacyAudit)
        {
            return useLegacyAudit ? GetLegacyColumns().ToArray() : _unifiedAuditTrailColumns.ToArray();
        }

        /// <summary>
        /// Table columns come first, then user-defined fields: columns A and B with field X give A,
        /// B, X. Duplicates are kept.
        /// </summary>
        private IEnumerable<string> GetLegacyColumns()
        {
            foreach (var column in _unifiedAuditTrailColumns)
            {
                yield return column;
            }

            foreach (var userDefinedField in _userDefinedFields)
            {
                yield return userDefinedField;
            }
        }

        /// <summary>
        /// Converts the file time to a UTC DateTime and embeds it as a text literal, not a bind
        /// value, inside TO_TIMESTAMP with a mask that includes fractional seconds, aliased
        /// CURRENTTIME. The result ends with a comma and a line break. A negative or out-of-range
        /// file time makes FromFileTimeUtc throw ArgumentOutOfRangeException.
        /// </summary>
        private string GetSearchStartTime()
        {
            var startTime = DateTime.FromFileTimeUtc(_searchStartTimeFileTime);
            // The string from ConnectionHelper.TimestampParameterFormat has to match the
            // 'YYYY-MM-DD HH24:MI:SS.FF' mask, or Oracle cannot parse the literal.
            return "TO_TIMESTAMP('" + startTime.ToString(ConnectionHelper.TimestampParameterFormat) + "', 'YYYY-MM-DD HH24:MI:SS.FF') AS CURRENTTIME,\r\n";
        }

        /// <summary>
        /// Yields lazily and afresh on each enumeration. The second item is a quoted string literal
        /// rather than a column name.
        /// </summary>
        private static IEnumerable<string> GetParameters()
        {
            yield return AuditSourceColumnName;
            yield return "'legacy'";
            yield return SessionIdColumnName;
            yield return ExtendedTimeStampColumnName;
            yield return UserNameColumnName;
            yield return OsUserNameColumnName;
            yield return UserHostColumnName;
            yield return CommentTextColumnName;
            yield return ProxyUserColumnName;
            yield return NewOwnerColumnName;
            yield return ObjectSchemaColumnName;
            yield return ObjectNameColumnName;
            yield return NewObjectNameColumnName;
            yield return ActionNameColumnName;
            yield return ActionColumnName;
            yield return ReturnCodeColumnName;
            yield return ScnColumnName;
            yield return SqlTextColumnName;
            yield return PrivUsedColumnName;
            yield return DbIdColumnName;
            yield return TargetUserColumnName;
            yield return UnifiedPoliciesColumnName;
            yield return FgaPoliciesColumnName;
            yield return ClientProgramNameColumnName;
            yield return ClientIdColumnName;
            yield return ClientIpColumnName;
            yield return ExcludedUserColumnName;
            yield return ExcludedSchemaColumnName;
            yield return ExcludedObjectColumnName;
            yield return AuditOptionColumnName;
            yield return ObjectPrivilegesColumnName;
            yield return SystemPrivilegesColumnName;
            yield return RmanSessionIdColumnName;
            yield return RmanSessionStampColumnName;
            yield return RmanOperationColumnName;
            yield return RmanObjectTypeColumnName;
            yield return RmanDeviceTypeColumnName;
            yield return DatapumpTextParametersColumnName;
            yield return DatapumpBoolParametersColumnName;
            yield return DirectPathNumColumnsLoadedColumnName;
            yield return DbHostNameColumnName;
            yield return StatementIdColumnName;
            yield return PrivOptionColumnName;
            yield return RoleColumnName;
        }
    }
}
