/*
 * Removes the stored server-side traces of servers that are no longer in use. Each trace is
 * deleted through its own T-SQL statements, and afterwards it is marked as deleted in its stored
 * trace info. Once marked, a trace is skipped on later runs.
 */
using System;
using System.Collections.Generic;
using Ellavan.SQLA.EventsLibrary.TraceConfig;
using Ellavan.SQLA.Common.ScopeProvider;
using System.Data.SqlClient;
using System.Diagnostics;
using Ellavan.SQLA.Library.ServerSessions.Version2;
using Ellavan.SQLA.EventsLibrary.Common;

using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Common;

namespace Ellavan.SQLA.EventsLibrary.Trace
{
    using Trace = System.Diagnostics.Trace;

    public static partial class TraceReaderHelper
    {
        /// <summary>
        /// Builds one TraceSessionRw for the whole task and deletes every trace id recorded for
        /// each server passed in.
        /// </summary>
        public static void DeteleTraces(IEnumerable<IServer> oldServers,TaskInfo taskInfo,ConnectionFactory connectionFactory)
        {
            var traceSessionRw = new TraceSessionRw(taskInfo, Constants.TraceName);
            foreach (var server in oldServers)
            {
                var traceInfoRw = traceSessionRw.GetTraceInfoRw(server);
                foreach (var traceId in traceInfoRw.GetTraceIds())
                {
                    DeleteTrace(traceId, server, traceInfoRw, connectionFactory);
                }
            }
        }

        private static void DeleteTrace(TraceId traceId, IServer server, TraceInfoRw traceInfoRw,ConnectionFactory connectionFactory)
        {
            Func<ISqlConnectionWrapper> getConnection=() => connectionFactory.CreateConnection(server);
            try
            {

                // A trace already marked deleted is skipped, so repeated runs issue no second
                // delete.
                if (traceInfoRw.IsTraceDelete(traceId))
                {
                    Trace.TraceInformation(string.Format(Resources.SkipTraceDelete, traceId));
                    return;
                }

                var tracePath = traceInfoRw.GetLogPath(traceId);
                // Reports through haveTraces whether any trace was found; when none was, nothing
                // is deleted, but the finally block still marks the trace.
                var firstTraceId = GetLastTraceId(tracePath,traceId,getConnection,out var haveTraces);
                Trace.TraceInformation(string.Format(Resources.FoundedTrace, traceId, haveTraces, firstTraceId));
                if (!haveTraces)
                    return;

                var maxTraceId = GetMaxTraceEventId(tracePath, traceId, getConnection);
                // The file trace is deleted only when the first id is 1, while the events trace is
                // always deleted up to maxTraceId.
                if (firstTraceId == 1)
                    DeleteTrace(string.Format(Constants.DeleteFileTraceTSql, maxTraceId), traceId.Server,getConnection);
                DeleteTrace(string.Format(Constants.DeleteEventsTraceTSql, maxTraceId), traceId.Server,getConnection);
                Trace.TraceInformation(string.Format(Resources.TraceFilesDeleted, traceId));

            }
            catch (Exception ex)
            {
                Trace.TraceWarning(String.Format(Resources.FailDeleteTrace, traceId, ex));
            }
            finally
            {
                try
                {
                    // Marks the trace even when deletion failed, so it will not be tried again;
                    // any error from marking is swallowed to keep the loop over other traces
                    // going.
                    traceInfoRw.SetIsDelete(traceId, true);
                }
                catch
                {
                    // ignored
                }
            }


        }
        private static void DeleteTrace(string tsql,string server, Func<ISqlConnectionWrapper> getconnect)
        {
            // Opens a new connection for each statement and allows the statement up to 600
            // seconds.
            using (var connection = getconnect())
            {
                connection.Open();
                using (var command = new SqlCommand(tsql, connection.SqlConnection))
                {
                    command.CommandTimeout = 600;
                    command.ExecuteNonQuery();
                }
            }
        }

       

        private static T GetValue<T>(object val)
        {
            // Maps a database null to default(T); any other value is cast directly and throws if
            // its type does not match.
            if (val == DBNull.Value)
                return default(T);
            return (T)val;
        }
        private static string GetPathForDeletedFile(string oldPath)
        {
            // Lowercases the path and places it between the two delete constants.
            return Constants.DeleteFileTraceTSql + oldPath.ToLower() + Constants.DeleteFileTraceTSql2;
        }

      
    }
}
