/*
 * Opens a SQL connection built from the auditor connection settings, then checks sys.databases for
 * a database named DY_DDC. If that database is absent it throws DatabaseNotFoundException; it
 * never creates one. Create must run before anything else uses the connection, and Dispose closes
 * it.
 */
using System.Data.SqlClient;
using Ellavan.DataClassification.CoreConfiguration;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification.Core
{

	public class DataClassificationDatabaseCreator : IDataClassificationDatabaseCreator
	{
		private SqlConnection _sqlConnection;
		private DataDiscoveryConfiguration m_configuration;
		/// <summary>
		/// The name is put into the query by string interpolation and compared to
		/// sys.databases.name.
		/// </summary>
		private readonly string m_databaseName = "DY_DDC";

		public DataClassificationDatabaseCreator(DataDiscoveryConfiguration configuration)
		{
			m_configuration = configuration;
		}

		private SqlConnection SqlConnection
		{
			get
			{
				return _sqlConnection;
			}
		}

		private DataDiscoveryConfiguration Configuration
		{
			get
			{
				return m_configuration;
			}
		}

		private string CreateSqlConnectionString()
		{
			return SqlConnectionCreator.Create(Configuration.UserConfiguration.EllavanAuditorSettings.Connection, string.Empty);
		}

		/// <summary>
		/// The order matters: IsDatabaseCreated queries the connection that CreateConnection opens,
		/// and with the steps reversed the command would get a null connection.
		/// </summary>
		public void Create()
		{
			CreateConnection();
			CheckDatabase();
		}

		private void CheckDatabase()
		{
			if (!IsDatabaseCreated())
				throw new DatabaseNotFoundException();
		}

		private bool IsDatabaseCreated()
		{
			object count = null;
			string sql = $"SELECT COUNT(*) FROM sys.databases WHERE name = '{m_databaseName}'";

			using (var command = new SqlCommandCreator())
			{
				count = command.Create(SqlConnection, sql, Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout).ExecuteScalar();
			}

			// The scalar is parsed through its string form. A null or unparseable value leaves
			// result at 0, which gives false, while a count of 1 gives true.
			int.TryParse(count?.ToString(), out var result);
			return result > 0;
		}

		private void CreateConnection()
		{
			_sqlConnection = new SqlConnection(CreateSqlConnectionString());
			SqlConnection.Open();
		}

		public void Dispose()
		{
			// If Create was never called, the field is still null and Dispose does nothing.
			if (null == SqlConnection)
				return;

			SqlConnection.Close();
		}
	}

}
