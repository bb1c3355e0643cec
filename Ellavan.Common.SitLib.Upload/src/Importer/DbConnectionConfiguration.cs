/*
 * Builds SQL Server connection strings and holds the database connection settings used by imports.
 * The settings class starts from fixed defaults that callers can overwrite through its properties.
 */
using System;
using Ellavan.Common.SitLib.Utils;
using Ellavan.Common.SitLib.Upload.DataBase;

namespace Ellavan.Common.SitLib.Upload.Importer
{
	public static class ConnectionStringBuilder
	{
		public const string ApplicationName = "Ellavan Auditor";

		public static string Build(string sqlServer, string dataBase, string applicationName)
		{
			return BuildBuilder(sqlServer, dataBase, applicationName, null, null).ToString();
		}

		public static string Build(string sqlServer, string dataBase, string applicationName, string sqlUserName, string sqlPassword)
		{
			return BuildBuilder(sqlServer, dataBase, applicationName, sqlUserName, sqlPassword).ToString();
		}

		private static System.Data.SqlClient.SqlConnectionStringBuilder BuildBuilder(string sqlServer, string dataBase, string applicationName, string sqlUserName, string sqlPassword)
		{
			var builder = new System.Data.SqlClient.SqlConnectionStringBuilder();
			builder.DataSource = sqlServer;
			builder.InitialCatalog = dataBase;
			builder.ApplicationName = applicationName;

			// A null user name selects integrated Windows authentication. Any other value,
			// including an empty string, selects SQL authentication with the given user and
			// password.
			if (sqlUserName == null)
			{
				builder.IntegratedSecurity = true;
			}
			else
			{
				builder.IntegratedSecurity = false;
				builder.UserID = sqlUserName;
				builder.Password = sqlPassword;
			}

			return builder;
		}
	}

	public class DbConnectionConfiguration
	{
		private string _connectionString;
		private int _connectionTimeout;
		private int _operationTimeout;
		private DeadlockRetryConfiguration _deadlockRetryConfig;
		private ConstraintCheck _constraintCheckMode;
		private Action<Action> _impersonationContextRunner;

		/// <summary>
		/// Each instance gets its own new DeadlockRetryConfiguration. ConnectionString and
		/// ImpersonationContextRunner are left null until they are set.
		/// </summary>
		public DbConnectionConfiguration()
		{
			ConnectionTimeout = 600;
			OperationTimeout = 86400;
			BulkInsertConstraintCheckMode = ConstraintCheck.Auto;
			DeadlockRetryConfiguration = new DeadlockRetryConfiguration();
		}

		public string ConnectionString
		{
			get { return this._connectionString; }
			set { this._connectionString = value; }
		}

		public int ConnectionTimeout
		{
			get { return this._connectionTimeout; }
			set { this._connectionTimeout = value; }
		}

		public int OperationTimeout
		{
			get { return this._operationTimeout; }
			set { this._operationTimeout = value; }
		}

		public DeadlockRetryConfiguration DeadlockRetryConfiguration
		{
			get { return this._deadlockRetryConfig; }
			set { this._deadlockRetryConfig = value; }
		}

		public ConstraintCheck BulkInsertConstraintCheckMode
		{
			get { return this._constraintCheckMode; }
			set { this._constraintCheckMode = value; }
		}

		public Action<Action> ImpersonationContextRunner
		{
			get { return this._impersonationContextRunner; }
			set { this._impersonationContextRunner = value; }
		}
	}
}
