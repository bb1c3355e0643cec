/*
 * Builds database helpers, each given the operation timeout read from the supplied
 * IDatabaseTimeout, so callers pass one timeout source instead of a number.
 */
using System.Data.SqlClient;

namespace Ellavan.Common.StateInTimeUpload
{
	public class DatabaseToolsFactory
	{
		public static DatabaseOperator GetDatabaseOperator(string provider, string connectionString, IDatabaseTimeout dbTimeout)
		{
			return new DatabaseOperator(provider, connectionString, dbTimeout.OperationTimeout);
		}

		public static SessionDatabaseOperator GetSitRetentionDatabaseOperator(string provider, string connectionString, IDatabaseTimeout dbTimeout)
		{
			return new SessionDatabaseOperator(provider, connectionString, dbTimeout.OperationTimeout);
		}

		/// <summary>
		/// Uses the caller's existing connection as it is rather than opening one from a connection
		/// string.
		/// </summary>
		public static SQLBulkCopyManager GetBulkCopyManager(SqlConnection connection, IDatabaseTimeout dbTimeout)
		{
			return new SQLBulkCopyManager(connection, dbTimeout.OperationTimeout);
		}
	}
}
