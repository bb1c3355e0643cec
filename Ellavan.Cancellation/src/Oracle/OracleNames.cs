// Lost constant classes of Ellavan.Cancellation, written from their callers: the audit options that
// OldAuditSettingsVisitor looks up in DBA_STMT_AUDIT_OPTS, and the column names and markers that
// QueryRestrictionsVisitor writes into the audit trail query (the names AuditTableRowWrapper reads).
namespace Ellavan.Cancellation.Oracle
{
    internal static class OracleAuditOption
    {
        internal const string ALTER_SYSTEM = "ALTER SYSTEM";
        internal const string CREATE_ANY_DIRECTORY = "CREATE ANY DIRECTORY";
        internal const string CREATE_ANY_OBJECT_IN_FLASHBACK_ARCHIVE_PRIVILEGE = "FLASHBACK ARCHIVE ADMINISTER";
        internal const string CREATE_USER = "CREATE USER";
        internal const string DATABASE_LINK = "DATABASE LINK";
        internal const string DELETE_ANY_TABLE = "DELETE ANY TABLE";
        internal const string EXECUTE = "EXECUTE PROCEDURE";
        internal const string INSERT_ANY_TABLE = "INSERT ANY TABLE";
        internal const string INSERT_TABLE = "INSERT TABLE";
        internal const string MATERIALIZED_VIEW = "MATERIALIZED VIEW";
        internal const string PLUGGABLE_DATABASE = "PLUGGABLE DATABASE";
        internal const string PROFILE = "PROFILE";
        internal const string ROLE = "ROLE";
        internal const string SELECT_ANY_TABLE = "SELECT ANY TABLE";
        internal const string SESSION = "CREATE SESSION";
        internal const string SYSTEM_AUDIT = "SYSTEM AUDIT";
        internal const string SYSTEM_GRANT = "SYSTEM GRANT";
        internal const string TRIGGER = "TRIGGER";
        internal const string UPDATE_ANY_TABLE = "UPDATE ANY TABLE";
        internal const string UPDATE_TABLE = "UPDATE TABLE";
        internal const string VIEW_OPTION = "VIEW";
    }

    internal static class OracleConstants
    {
        /// <summary>How the session audit option is named in an error.</summary>
        internal const string Logon = "Logon";
    }

    internal static class MainColumns
    {
        internal const string OPNAME = "ACTION#";
        internal const string STATEMENT_ID = "STATEMENTID";
        internal const string USERID = "USERID";
        internal const string OWNER = "OBJ$SCHEMA";
        internal const string OBJ_NAME = "OBJ$NAME";
        internal const string RETURNCODE = "RETURNCODE";
        internal const string ACTION = "AUDIT$OPTION";
    }

    internal static class RawDataNodeBuild
    {
        /// <summary>What the audit query gives for an empty text column (failed logons have no user).</summary>
        internal const string EMPTY_STRING_VALUE = " ";

        /// <summary>An empty number column; a RETURNCODE of 0 is success.</summary>
        internal const int EMPTY_DEC_VALUE = 0;
    }

    internal static class AuditOpCodeMapper
    {
        internal const string AUDIT_OPTION_SYSDBA = "SYSDBA";
    }
}
