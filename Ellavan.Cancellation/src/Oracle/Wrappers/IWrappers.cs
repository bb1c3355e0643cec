// Lost interfaces of Ellavan.Cancellation, written from their implementations in this folder and their
// callers (the builders, the visitors, DataCollector, ConnectionHelper).
using System;
using System.Collections.Generic;

namespace Ellavan.Cancellation.Oracle.Wrappers
{
    internal interface IFgaAuditSettingsTableWrapper
    {
        bool Select { get; }
        bool Insert { get; }
        bool Update { get; }
        bool Delete { get; }
    }

    internal interface IObjectAuditTableWrapper
    {
        string Delete { get; }
        string Insert { get; }
        string Select { get; }
        string Update { get; }
        string Flashback { get; }
        string Rename { get; }
    }

    /// <summary>One row of the audit trail.</summary>
    internal interface IAuditTableRowWrapper
    {
        int Action { get; }
        int ReturnCode { get; }
        string CommentText { get; }
        string ProxyUser { get; }
        string Schema { get; }
        string NewOwner { get; }
        string Name { get; }
        string NewName { get; }
        int AuditType { get; }
        string AuditSource { get; }
        long SessionId { get; }
        string SCN { get; }
        string SqlText { get; }
        string DbId { get; }
        string PrivUsed { get; }
        string TargetUser { get; }
        string ActionName { get; }
        string User { get; }
        string OsUser { get; }
        string Host { get; }
        string UnifiedPolicies { get; }
        string FgaPolicies { get; }
        string ClientProgram { get; }
        string ClientId { get; }
        string ClientIp { get; }
        string ExcludedUser { get; }
        string ExcludedSchema { get; }
        string ExcludedObject { get; }
        string AuditOption { get; }
        string ObjectPrivileges { get; }
        string SystemPrivileges { get; }
        long StatementId { get; }
        string RmanSessionId { get; }
        string RmanSessionStamp { get; }
        string RmanOperation { get; }
        string RmanObjectType { get; }
        string RmanDeviceType { get; }
        string DatapumpTextParameters { get; }
        string DatapumpBoolParameters { get; }
        string DirectPathLoadApiColumnsLoaded { get; }
        string DbHostName { get; }
        string PrivOption { get; }
        string Role { get; }
        DateTime Time { get; }
    }
}
