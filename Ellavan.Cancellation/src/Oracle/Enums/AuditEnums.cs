// Lost enums of Ellavan.Cancellation (namespace Oracle.Enums), written from their callers: the audit
// objects (Knowledge), the builders, the visitors and OracleAuditSettingsManager.
using System;

namespace Ellavan.Cancellation.Oracle.Enums
{
    /// <summary>The AUDIT$TYPE of an audit row (the unified audit trail's type bits; Sysdba and Mandatory
    /// are the SYS operations trails).</summary>
    internal enum AuditTypes
    {
        Standard = 1,
        FineGgrained = 2,
        Datapump = 8,
        RMAN = 16,
        DirectPath = 32,
        Sysdba = 1024,
        Mandatory = 2048,
    }

    internal enum AuditCategory
    {
        Configuration,
        Logons,
        SensitiveData,
    }

    /// <summary>Which outcome of an audited operation is not audited.</summary>
    [Flags]
    internal enum AuditSettingValue
    {
        None = 0,
        Success = 1,
        Failure = 2,
    }

    // Oracle action codes (AUDIT_ACTIONS), as the builders and QueryRestrictionsVisitor name them.
    internal enum ProfilesActions
    {
        ProfilesCreated = 65,
        ProfilesRemoved = 66,
        ProfilesModified = 67,
    }

    internal enum RmanActions
    {
        RmanCreated = 47,
    }

    internal enum RolesActions
    {
        RoleAdded = 52,
        RoleDropped = 54,
        RoleSet = 55,
        RoleModified = 79,
    }

    internal enum SysdbaActions
    {
        ContetnsCreated = 0,
    }

    /// <summary>The codes of the SystemSettings builder, in its order.</summary>
    internal enum SystemActions
    {
        AuditingChanged = 30,
        AuditOptionModified = 31,
        MemberAdded = 104,
        MemberDropped = 105,
        InterformMessageSent = 106,
        ArchiverAdded = 107,
        ConfigModified = 35,
        ParametrModified = 49,
        AuditPolicyCreated = 229,
        AuditPolicyModified = 230,
        AuditPolicyDropped = 231,
        ArchiverDropped = 139,
        DataBaseStarted = 138,
        ArchiverModified = 128,
        DBActionConfig = 204,
        DBControlConfig = 28,
    }

    /// <summary>The codes of the SensitiveDataAudit builder (insert, select, update, delete, merge,
    /// flashback table), in its order.</summary>
    internal enum ClassificationActions
    {
        AuditStarted = 2,
        AuditFinished = 3,
        AuditSessionDuration = 6,
        SensitiveDataFound = 7,
        SensitiveDataRemoved = 189,
        ClassificationFailed = 205,
    }

    /// <summary>Positions of the object privilege flags (OBJ$PRIVILEGES).</summary>
    internal enum ObjectPrivilegesEnum
    {
        Alter,
        Audit,
        Comment,
        Delete,
        Grant,
        Index,
        Insert,
        Lock,
        Rename,
        Select,
        Update,
        References,
        Execute,
    }
}
