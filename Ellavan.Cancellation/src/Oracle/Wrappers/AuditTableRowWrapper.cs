/*
 * Exposes one audit table row as typed properties. Each getter looks up a fixed column name in the
 * wrapped TableRow on every access and converts the value. Numeric columns go through
 * Convert.ToInt32 or Convert.ToInt64, the timestamp through Convert.ToDateTime, and text columns
 * through ToString. Nothing is checked at construction, so a missing or unconvertible column only
 * shows up when its property is read. AuditSource, SCN and DbId pass a null column value through
 * as null, while the other text properties call ToString directly.
 */
using System;
using System.Data;

namespace Ellavan.Cancellation.Oracle.Wrappers {

    /// <summary>
    /// Represents a single row in audit table. The row may represent audit entry that is returned to Ellavan Auditor
    /// or an audit entry that has been filtered out (see <see cref="IAuditTableRowWrapper.ReturnCode"/> for more details).
    /// </summary>
    internal class AuditTableRowWrapper : IAuditTableRowWrapper {
        /// <summary>
        /// The row is held by reference and read on each property access, with no cached values, so
        /// every getter reflects what the row holds at that moment.
        /// </summary>
        private readonly TableRow row;

        /// <summary>
        /// There is no null check here, so a null row fails only when a property is first read,
        /// with a NullReferenceException from the GetValue call.
        /// </summary>
        internal AuditTableRowWrapper(TableRow row) {
            this.row = row;
        }

        /// <see cref="IAuditTableRowWrapper.Action"/>
        public int Action {
            get {
                // Convert.ToInt32 accepts any IConvertible value, such as a decimal from an Oracle
                // NUMBER, and returns 0 for a null reference. A fractional decimal is rounded to
                // even, so 2.5 becomes 2 and 3.5 becomes 4. A DBNull value throws
                // InvalidCastException, and a value outside the int range throws
                // OverflowException.
                return Convert.ToInt32(row.GetValue("ACTION#"));
            }
        }

        /// <see cref="IAuditTableRowWrapper.ReturnCode"/>
        public int ReturnCode {
            get {
                // Same conversion as Action, so a null value reads as 0 and cannot be told apart
                // from a stored zero.
                return Convert.ToInt32(row.GetValue("RETURNCODE"));
            }
        }

        /// <see cref="IAuditTableRowWrapper.CommentText"/>
        public string CommentText {
            get {
                // Text getters like this one call ToString directly, so a null column value throws
                // NullReferenceException, while a DBNull value becomes an empty string.
                return row.GetValue("COMMENT$TEXT").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.ProxyUser"/>
        public string ProxyUser {
            get {
                return row.GetValue("PROXY_SESSIONID").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.Schema"/>
        public string Schema {
            get {
                return row.GetValue("OBJ$SCHEMA").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.NewOwner"/>
        public string NewOwner {
            get {
                return row.GetValue("NEW_OWNER").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.Name"/>
        public string Name {
            get {
                return row.GetValue("OBJ$NAME").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.NewName"/>
        public string NewName {
            get {
                return row.GetValue("NEW_NAME").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.AuditType"/>
        public int AuditType {
            get {
                return Convert.ToInt32(row.GetValue("AUDIT$TYPE"));
            }
        }

        /// <see cref="IAuditTableRowWrapper.AuditSource"/>
        public string AuditSource {
            get {
                var value = row.GetValue("AUDIT$SOURCE");

                // Unlike most text properties, a null column value yields null instead of
                // throwing. A DBNull value still becomes an empty string, not null.
                return value == null ? (string)null  : value.ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.SessionId"/>
        public long SessionId {
            get {
                // Converted to long rather than int, so session numbers above 2,147,483,647 still
                // fit, and a null value gives 0.
                return Convert.ToInt64(row.GetValue("SES#"));
            }
        }

        /// <see cref="IAuditTableRowWrapper.SCN"/>
        public string SCN {
            get {
                var value = row.GetValue("CLIENTSCN");

                // Same null pass-through as AuditSource.
                return value == null ? (string)null : value.ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.SqlText"/>
        public string SqlText {
            get {
                return row.GetValue("SQLTEXT").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.DbId"/>
        public string DbId {
            get {
                var value = row.GetValue("DBID");

                // Same null pass-through as AuditSource.
                return value == null ? (string)null : value.ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.PrivUsed"/>
        public string PrivUsed {
            get {
                return row.GetValue("PRIV$USED").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.TargetUser"/>
        public string TargetUser {
            get {
                return row.GetValue("OBJPRIV$USER").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.ActionName"/>
        public string ActionName {
            get {
                return row.GetValue("ACTION_NAME").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.User"/>
        public string User {
            get {
                return row.GetValue("USERID").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.OsUser"/>
        public string OsUser {
            get {
                return row.GetValue("OS$USERID").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.Host"/>
        public string Host {
            get {
                return row.GetValue("USERHOST").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.UnifiedPolicies"/>
        public string UnifiedPolicies {
            get {
                return row.GetValue("AUDIT$UNIFIED_POLICIES").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.FgaPolicies"/>
        public string FgaPolicies {
            get {
                // Both policy properties return the column text as is, without splitting it when
                // several policy names are stored together.
                return row.GetValue("UNIFIED_AUDIT$FGA_POLICY_NAME").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.ClientProgram"/>
        public string ClientProgram {
            get {
                return row.GetValue("CLIENT_PROGRAM_NAME").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.ClientId"/>
        public string ClientId {
            get {
                return row.GetValue("CLIENT_ID").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.ClientIp"/>
        public string ClientIp {
            get {
                return row.GetValue("CLIENT_INFO").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.ExcludedUser"/>
        public string ExcludedUser {
            get {
                return row.GetValue("EXCLUDED_USER").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.ExcludedSchema"/>
        public string ExcludedSchema {
            get {
                return row.GetValue("EXCLUDED_SCHEMA").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.ExcludedObject"/>
        public string ExcludedObject {
            get {
                return row.GetValue("EXCLUDED_OBJECT").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.AuditOption"/>
        public string AuditOption {
            get {
                return row.GetValue("AUDIT$OPTION").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.ObjectPrivileges"/>
        public string ObjectPrivileges {
            get {
                return row.GetValue("OBJECT_PRIVILEGES").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.SystemPrivileges"/>
        public string SystemPrivileges {
            get {
                return row.GetValue("SYSTEM_PRIVILEGES").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.StatementId"/>
        public long StatementId {
            get {
                // Also long-typed, with the same null-to-0 rule as SessionId.
                return Convert.ToInt64(row.GetValue("STATEMENTID"));
            }
        }

        /// <see cref="IAuditTableRowWrapper.RmanSessionId"/>
        public string RmanSessionId {
            get {
                return row.GetValue("RMAN_SESSION_RECID").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.RmanSessionStamp"/>
        public string RmanSessionStamp {
            get {
                return row.GetValue("RMAN_SESSION_STAMP").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.RmanOperation"/>
        public string RmanOperation {
            get {
                return row.GetValue("RMAN_OPERATION").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.RmanObjectType"/>
        public string RmanObjectType {
            get {
                return row.GetValue("RMAN_OBJECT_TYPE").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.RmanDeviceType"/>
        public string RmanDeviceType {
            get {
                return row.GetValue("RMAN_DEVICE_TYPE").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.DatapumpTextParameters"/>
        public string DatapumpTextParameters {
            get {
                // Only the column with suffix 1 is read, for both this and the boolean parameters
                // property.
                return row.GetValue("DATAPUMP_TEXT_PARAMETERS1").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.DatapumpBoolParameters"/>
        public string DatapumpBoolParameters {
            get {
                return row.GetValue("DATAPUMP_BOOL_PARAMETERS1").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.DirectPathLoadApiColumnsLoaded"/>
        public string DirectPathLoadApiColumnsLoaded {
            get {
                return row.GetValue("DIRECT_PATH_LOAD_API_COLUMNS_LOADED").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.DbHostName"/>
        public string DbHostName {
            get {
                return row.GetValue("DBHOSTNAME").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.PrivOption"/>
        public string PrivOption {
            get {
                return row.GetValue("PRIV$OPTION").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.Role"/>
        public string Role {
            get {
                return row.GetValue("ROLE").ToString();
            }
        }

        /// <see cref="IAuditTableRowWrapper.Time"/>
        public DateTime Time {
            get {
                // Convert.ToDateTime returns DateTime.MinValue for a null reference and parses a
                // string value with the current culture. A value that is already a DateTime is
                // returned unchanged.
                return Convert.ToDateTime(row.GetValue("TIMESTAMP#"));
            }
        }
    }
}
