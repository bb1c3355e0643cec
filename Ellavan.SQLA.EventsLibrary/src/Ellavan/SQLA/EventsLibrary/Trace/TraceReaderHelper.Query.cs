// The rest of TraceReaderHelper, lost from the decompiled tree and written from its caller (DeleteTrace): the
// server-side traces of one trace id, those whose files lie in its log path and carry its name.
using System;
using System.Data.SqlClient;
using System.IO;
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.Library.DatabaseManagment;

namespace Ellavan.SQLA.EventsLibrary.Trace
{
    public static partial class TraceReaderHelper
    {
        /// <summary>The status of the latest such trace (1 running); haveTraces tells whether there is one.</summary>
        private static int GetLastTraceId(string tracePath, TraceId traceId, Func<ISqlConnectionWrapper> getConnection, out bool haveTraces)
        {
            int status = 0, lastId = -1;
            ForEachTrace(tracePath, traceId, getConnection, (id, traceStatus) =>
            {
                if (id > lastId)
                {
                    lastId = id;
                    status = traceStatus;
                }
            });
            haveTraces = lastId >= 0;
            return status;
        }

        /// <summary>The id of the latest such trace, 0 when there is none.</summary>
        private static int GetMaxTraceEventId(string tracePath, TraceId traceId, Func<ISqlConnectionWrapper> getConnection)
        {
            int maxId = 0;
            ForEachTrace(tracePath, traceId, getConnection, (id, status) => maxId = Math.Max(maxId, id));
            return maxId;
        }

        private static void ForEachTrace(string tracePath, TraceId traceId, Func<ISqlConnectionWrapper> getConnection, Action<int, int> action)
        {
            using (var connection = getConnection())
            {
                connection.Open();
                using (var command = new SqlCommand("SELECT [id], [status], [path] FROM sys.traces WHERE [path] IS NOT NULL", connection.SqlConnection))
                {
                    command.CommandTimeout = 600;
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var path = GetValue<string>(reader["path"]);
                            var dir = Path.GetDirectoryName(path) ?? string.Empty;
                            var file = Path.GetFileNameWithoutExtension(path) ?? string.Empty;
                            if (dir.Equals((tracePath ?? string.Empty).TrimEnd('\\'), StringComparison.InvariantCultureIgnoreCase) &&
                                file.IndexOf(traceId.TraceName.ToLower(), StringComparison.InvariantCultureIgnoreCase) >= 0)
                                action(GetValue<int>(reader["id"]), GetValue<int>(reader["status"]));
                        }
                    }
                }
            }
        }
    }
}
