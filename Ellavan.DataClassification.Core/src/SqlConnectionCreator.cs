/*
 * Builds SQL Server connection strings from a Connection's server, database, timeout and
 * credential settings. It also returns a copy of a connection string with the password masked for
 * logging.
 */
using System.Data.Common;
using System.Data.SqlClient;

namespace Ellavan.DataClassification.Core
{
    public static class SqlConnectionCreator
    {
        /// <summary>
        /// nameof yields the class name, which the server reports as the application name of every
        /// connection built here.
        /// </summary>
        private static readonly string applicationName = nameof(SqlConnectionCreator);

        public static string Create(Connection connection, string databaseName)
        {
            var builder = new SqlConnectionStringBuilder
            {
                ApplicationName = applicationName,
                InitialCatalog = databaseName,
                DataSource = connection.SqlServer,
                ConnectTimeout = connection.ConnectTimeout,
                IntegratedSecurity = connection.IntegratedSecurity
            };

            // With integrated security the Windows identity is used, so no user name or password
            // is added.
            if (connection.IntegratedSecurity)
            {
                return builder.ConnectionString;
            }

            builder.UserID = connection.UserID;
            builder.Password = connection.Password;
            return builder.ConnectionString;
        }

        public static string Create(Connection connection)
        {
            return Create(connection, connection.DatabaseName);
        }

        public static string TraceSqlConnection(string connectionString)
        {
            var builder = new SqlConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            // The mask is set even when the input had no password, so the traced string always
            // shows a Password entry.
            builder.Password = "********";
            return builder.ConnectionString;
        }

    }
}
