// Lost interface of Ellavan.Cancellation; ConnectionHelper is its implementation.
using System;
using System.Collections.Generic;
using Ellavan.Cancellation.Oracle.Knowledge;
using Ellavan.Cancellation.Oracle.Wrappers;

namespace Ellavan.Cancellation.Oracle
{
    internal interface IConnectionHelper : IDisposable
    {
        int MajorVersion { get; }

        string ResolveReturnCode(int returnCode);

        IOracleAuditSettingsManager GetAuditSettingsManager(IEnumerable<OracleAuditObject> objectList, bool checkPermissions, bool hasUnifiedPrivileges);

        bool IsCluster();

        bool IsUnifiedAuditExist();

        string GetContainerName();

        string GetInstanceName();

        bool IsInstanceVersion12_2();

        long GetCurrentSessionId();

        long GetCurrentUnifiedSessionId();

        string RunQuery(string sql);

        IOracleDataReaderWrapper GetQueryResult(string sql);
    }

    /// <summary>The rows of a query's result; UnifiedAuditSettingsVisitor also reads it row by row.</summary>
    internal interface IOracleDataReaderWrapper : IEnumerable<List<object>>, IDisposable
    {
        bool Read();

        object this[int index] { get; }
    }

    internal interface IOracleAuditSettingsManager
    {
        IEnumerable<AuditSettingsError> CheckAudit();

        long GetLastUnifiedAuditCleanupEvent(long lastHistoryPoll);

        long GetLastOldAuditCleanupEvent(long lastHistoryPoll);
    }
}
