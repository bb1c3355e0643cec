/*
 * Opens a SqlConnection in up to three attempts and checks cancellation before each one. Each
 * failure is logged, and the code waits RetryTime milliseconds before the next try. If the third
 * attempt fails, its exception is rethrown to the caller.
 */
using Ellavan.Common.SitLib.Utils;
using System;
using System.Data;
using System.Data.SqlClient;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    /// <summary>
    /// Represents an open call to a Sql server, that supports retrying in case the call fails
    /// </summary>
    public class TimeoutOpenSqlConnection : IOpenConnectionOperation
    {
        private readonly SqlConnection Connection;
        private readonly int RetryTime;
        private ITraceLogger Trace;
        private readonly ICancellationToken Ctrl;

        public TimeoutOpenSqlConnection(SqlConnection connection, int timeout, ITraceLogger trace, ICancellationToken ct)
        {
            Connection = connection;
            RetryTime = timeout;
            Trace = trace;
            Ctrl = ct;
        }

        public void Open()
        {
            Exception storedException;
            // This counts total attempts, including the first one, and it goes down only when an
            // attempt fails.
            var retries = 3;

            while (true)
            {
                Ctrl.ThrowIfCancellationRequested();

                try
                {
                    // A Broken connection is closed first so that Open can run. Any state other
                    // than Broken or Closed skips both calls and counts as success.
                    if (Connection.State == ConnectionState.Broken)
                    {
                        Connection.Close();
                    }

                    if (Connection.State == ConnectionState.Closed)
                    {
                        Connection.Open();
                    }
                }
                catch (Exception e)
                {
                    storedException = e;
                    retries--;
                    Trace.TraceError("Attempt failed: {0} - {1}. {2} attempts left.", storedException.GetType(), storedException.Message, retries);
                    if (storedException is SqlException sqlException)
                    {
                        Trace.TraceError("SqlException: {Number}", sqlException.Number);
                    }
                    if (retries <= 0)
                    {
                        // throw; rethrows the caught exception and keeps its original stack trace.
                        throw;
                    }

                    // The pause waits on Ctrl's WaitHandle, and the next pass checks cancellation
                    // before retrying. A RetryTime of zero or less retries at once.
                    if (RetryTime > 0)
                        Ctrl.WaitHandle.WaitOne(RetryTime);

                    continue;
                }

                break;
            }
        }

    }
}
