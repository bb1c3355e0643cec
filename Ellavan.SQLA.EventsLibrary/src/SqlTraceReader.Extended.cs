/*
 * Tears down the extended events session behind this trace and finds the directory the active log
 * is written to. DeleteExtendedEventsSession returns early when the configuration already marks
 * the trace deleted. Otherwise it reads the session state with GetHistoryStatus and, if the
 * session is open, runs one or two formatted commands keyed by the highest sequence in storage.
 * Outside cleanup mode it then marks the trace deleted, even when a step throws.
 * GetActiveDirectory caches its answer in _activeLogPath, so the server is queried only while that
 * cache is empty.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.Library.DatabaseManagment;

internal sealed partial class SqlTraceReader
{
    #region ExtendedEvents routine

    /// <summary>
    /// isCleanup selects the directory to act on: the given logPath for a previous location, or the
    /// current active directory. In cleanup mode the delete flag is left as it is, so the current
    /// trace keeps its state.
    /// </summary>
    private void DeleteExtendedEventsSession(bool isCleanup, string logPath)
    {
        try
        {
            if (_traceConfig.IsTraceDelete(_id))
            {
                Trace.TraceInformation(string.Format(StringResolver.GetCachedString(1469253641), _id));
                return;
            }
            string path = isCleanup ? logPath : GetActiveDirectory();
            int status = GetHistoryStatus(path, out bool traceOpen);
            Trace.TraceInformation($"Start Trace {_id} after GetHistoryStatus, _traceOpen={traceOpen}, status={status}");
            if (!traceOpen)
                return;

            int sequence = GetMaxSequenceInStorage(path);
            // Status 1 gets an extra command before query2; any other status runs query2 alone.
            // Both use the same sequence value.
            if (status == 1)
            {
                string query1 = string.Format(StringResolver.GetCachedString(1469253985), sequence);
                ExecuteSqlNonQuery(query1);
            }
            string query2 = string.Format(StringResolver.GetCachedString(1469253958), sequence);
            ExecuteSqlNonQuery(query2);
            Trace.TraceInformation(string.Format(StringResolver.GetCachedString(1469255625), _id));
        }
        finally
        {
            // An exception from SetIsDelete is swallowed so it cannot replace an exception already
            // leaving the try block.
            if (!isCleanup)
            {
                try
                {
                    _traceConfig.SetIsDelete(_id, true);
                }
                catch
                {
                }
            }
        }
    }
    #endregion

    private string GetActiveDirectory()
    {
        // A non-empty path from the constructor or an earlier call is returned without a database
        // round trip.
        if (!string.IsNullOrEmpty(_activeLogPath))
            return _activeLogPath;
        string query = StringResolver.GetCachedString(1469254972);
        SqlCommand sqlCommand = default;
        using (ISqlConnectionWrapper cw = _connectionFactory.CreateConnection(_server))
        {
            cw.Open();
            using (sqlCommand = new SqlCommand(query, cw.SqlConnection))
            using (SqlDataReader dr = sqlCommand.ExecuteReader())
            {
                if (dr.Read())
                {
                    // Only the first row is used. For example, a file_name of "D:\Data\t.xel"
                    // gives "D:\Data", which the next steps turn into "D:\Data\".
                    string activeDir = Path.GetDirectoryName((string)dr[@"file_name"]);
                    if (string.IsNullOrEmpty(activeDir))
                        throw new InvalidOperationException(string.Format(StringResolver.GetCachedString(1469254921), _id));

                    // The trailing backslash lets callers append a file name to the directory
                    // directly.
                    if (!activeDir.EndsWith(@"\"))
                        activeDir += @"\";
                    Trace.TraceInformation($"Start Trace {_id} active dir={activeDir}");
                    _activeLogPath = activeDir;
                    return activeDir;
                }
                // An empty result set is an error rather than an empty path.
                throw new InvalidOperationException(StringResolver.GetCachedString(1469254847));
            }
        }
    }
}
