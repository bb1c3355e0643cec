// Written from its caller (SQLBulkCopyManager): the extension was lost from this assembly.
using System.Data;
using System.Data.SqlClient;
using Ellavan.Common.StateInTime;

namespace Ellavan.Common.StateInTimeUpload
{
    internal static class SqlConnectionExtensions
    {
        /// <summary>
        /// Makes sure the connection is open before it is used, as DatabaseOperator.OpenConnection
        /// does: a broken connection is closed first, a closed one is opened.
        /// </summary>
        public static void KeepConnectionOpen(this SqlConnection connection)
        {
            if (connection.State == ConnectionState.Broken)
            {
                connection.Close();
            }

            if (connection.State != ConnectionState.Open)
            {
                FaultTolerance.Retry(connection);
            }
        }
    }
}
