// Written from its caller (DatabaseOperator.OpenConnection, which leaves opening and retrying to
// it): the class was lost, and no other part declares Ellavan.Common.StateInTime.
using System;
using System.Data.Common;
using System.Diagnostics;
using System.Threading;

namespace Ellavan.Common.StateInTime
{
    /// <summary>
    /// Opens a database connection, trying again after a short pause when the server does not
    /// answer; the last failure is thrown.
    /// </summary>
    public static class FaultTolerance
    {
        private const int Attempts = 3;
        private static readonly TimeSpan Pause = TimeSpan.FromSeconds(1);

        public static void Retry(DbConnection connection)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    connection.Open();
                    return;
                }
                catch (DbException e) when (attempt < Attempts)
                {
                    Trace.TraceWarning("Open connection, attempt {0}: {1}", attempt, e.Message);
                    Thread.Sleep(Pause);
                }
            }
        }
    }
}
