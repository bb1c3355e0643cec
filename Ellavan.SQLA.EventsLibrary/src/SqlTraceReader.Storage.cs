// The rest of SqlTraceReader, lost from the decompiled tree and written from its callers in
// SqlTraceReader(.Extended).cs: the state of this reader's server-side trace (found through
// ValidatePathExistence among the server's traces) and the reading of one stored event row.
using System;
using System.Data.SqlClient;
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.Library.DatabaseManagment;

internal sealed partial class SqlTraceReader
{
    private const string SelectServerTraces = "SELECT [id], [status], [path] FROM sys.traces WHERE [path] IS NOT NULL";

    /// <summary>
    /// The status of this reader's latest trace whose files lie in logPath (1 running, 0 stopped); traceOpen
    /// tells whether there is such a trace at all.
    /// </summary>
    private int GetHistoryStatus(string logPath, out bool traceOpen)
    {
        traceOpen = false;
        int status = 0;
        int lastId = -1;
        ForEachOwnTrace(logPath, (id, traceStatus) =>
        {
            if (id > lastId)
            {
                lastId = id;
                status = traceStatus;
            }
        });
        traceOpen = lastId >= 0;
        return status;
    }

    /// <summary>The id of this reader's latest trace whose files lie in logPath, 0 when there is none.</summary>
    private int GetMaxSequenceInStorage(string logPath)
    {
        int maxId = 0;
        ForEachOwnTrace(logPath, (id, status) => maxId = Math.Max(maxId, id));
        return maxId;
    }

    private void ForEachOwnTrace(string logPath, Action<int, int> action)
    {
        using (ISqlConnectionWrapper cw = _connectionFactory.CreateConnection(_server))
        {
            cw.Open();
            using (var sqlCommand = new SqlCommand(SelectServerTraces, cw.SqlConnection))
            {
                sqlCommand.CommandTimeout = 600;
                using (SqlDataReader dr = sqlCommand.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        if (ValidatePathExistence(logPath, GetNullableValue<string>(dr["path"])))
                            action(GetNullableValue<int>(dr["id"]), GetNullableValue<int>(dr["status"]));
                    }
                }
            }
        }
    }

    /// <summary>One stored trace row, by the trace's column names; StartTimeUtc corrects the server's clock offset.</summary>
    private SqlEvent ReadSqlEvent(SqlDataReader dataReader)
    {
        var se = new SqlEvent
        {
            EventId = GetNullableValue<int>(dataReader["EventClass"]),
            LoginName = GetNullableValue<string>(dataReader["LoginName"]),
            NtLoginName = GetNullableValue<string>(dataReader["NTUserName"]),
            StartTime = GetNullableValue<DateTime>(dataReader["StartTime"]),
            EventSequence = GetNullableValue<long>(dataReader["EventSequence"]),
            TextData = GetNullableValue<string>(dataReader["TextData"]),
            ServerName = GetNullableValue<string>(dataReader["ServerName"]),
            HostName = GetNullableValue<string>(dataReader["HostName"]),
            Error = GetNullableValue<int>(dataReader["Error"]),
            State = GetNullableValue<int>(dataReader["State"]),
            ApplicationName = GetNullableValue<string>(dataReader["ApplicationName"]),
            DatabaseID = GetNullableValue<int>(dataReader["DatabaseID"]),
            DatabaseName = GetNullableValue<string>(dataReader["DatabaseName"]),
            ObjectName = GetNullableValue<string>(dataReader["ObjectName"]),
            ParentName = GetNullableValue<string>(dataReader["ParentName"]),
            Permissions = GetNullableValue<long>(dataReader["Permissions"])
        };
        se.StartTimeUtc = (se.StartTime + _clockOffset.GetValueOrDefault()).ToUniversalTime();
        foreach (ISqlEventHandler handler in _handlerClients)
            handler.HandleEvent(se);
        return se;
    }
}
