namespace Ellavan.CommonAPI.Diagnostics
{
    using System.Data.SqlClient;
    using Ellavan.CommonAPI.Interfaces;

    /// <summary>
    /// SQL Server versionr logging helper.
    /// </summary>
    public static class SqlServerTraceHelper
    {
        /// <summary>
        /// Trace sql connection version.
        /// </summary>
        /// <param name="connection">Sql connection to use.</param>
        /// <param name="message">Trace message.</param>
        /// <param name="logWriter">Log writer instance.</param>
        public static void TraceSqlServerConnectionVersion(SqlConnection connection, string message, ILogWriter logWriter)
        {
            // Throws if the connection is not open, because ServerVersion needs an open
            // connection.
            logWriter.TraceInformation(message + " SQL Server version: " + connection.ServerVersion);
        }
    }
}
