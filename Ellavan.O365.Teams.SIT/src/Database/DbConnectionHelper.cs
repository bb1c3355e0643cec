/*
 * Static helpers for opening and closing ADO.NET connections. Open retries when
 * InvalidOperationException is thrown, closing a connection left broken, executing or fetching
 * before reopening it. Final failure is wrapped in TeamsCollectorException naming the database.
 * Close logs errors instead of throwing, so it can run during cleanup.
 */
using System;
using System.Data;
using Ellavan.O365.Teams.Common.Utils;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common;

namespace Ellavan.O365.Teams.SIT.Database
{
    public static class DbConnectionHelper
    {
        public static void Open(IDbConnection connection, TimeSpan? delayBetweenRetries = null, int retryAttempts = 3)
        {
            try
            {
                // The delay between retries defaults to 10000 ms; passing 2 seconds gives 2000.
                var timeout = delayBetweenRetries.HasValue ? Convert.ToInt32(delayBetweenRetries.Value.TotalMilliseconds) : 10000;

                new RetryHelper(exception => exception is InvalidOperationException, retryAttempts, timeout, 1, false, false).Execute(() =>
                {
                    // An already open connection is left alone, so callers may call Open before
                    // every command.
                    if (connection.State == ConnectionState.Open) return;

                    // A connection in one of these states cannot be reopened directly, so it is
                    // closed first.
                    if (connection.State == ConnectionState.Broken || connection.State == ConnectionState.Executing || connection.State == ConnectionState.Fetching)
                    {
                        Close(connection);
                    }
                    connection.Open();
                }, System.Threading.CancellationToken.None);
            }
            catch(Exception exc)
            {
                throw new TeamsCollectorException("Failed to open connection, database:" + connection.Database, exc);
            }
        }
        
        public static void Close(IDbConnection connection)
        {
            try
            {
                if (connection.State != ConnectionState.Closed)
                {
                    connection.Close();
                }
            }
            catch (Exception e)
            {
                Logger.Error("Failed to close connection", e);
            }
            
        }

        /// <summary>
        /// True only for Broken or Closed; Connecting, Executing and Fetching return false.
        /// </summary>
        public static bool IsBrokenOrClosed(IDbConnection connection)
        {
            return (connection.State == ConnectionState.Broken) || (connection.State == ConnectionState.Closed);
        }
    }
}
