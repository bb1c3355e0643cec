/*
 * Builds SQL Server connection strings from the reporting settings, tagged with a fixed
 * application name, and produces a copy with the password masked for logging.
 */
using Ellavan.Common.Services.Security;

using System.Data.SqlClient;

namespace Ellavan.ADA.AicIntegration
{
    public static class SqlConnectionCreator
    {
        private static readonly string ApplicationName = "Ellavan ADA";

        public static string Create(AicConnectionSettings connection)
        {
            var builder = new SqlConnectionStringBuilder
            {
                ApplicationName = ApplicationName,
                InitialCatalog = connection.ReportingSettings.Database,
                DataSource = connection.ReportingSettings.SqlServerInstance,
                ConnectTimeout = connection.ConnectTimeout,
                IntegratedSecurity = connection.ReportingSettings.WindowsAuthentication
            };

            // With Windows authentication, integrated security is used and no user or password is
            // set; otherwise the SecureString password is turned into plain text for the SQL
            // login.
            if (!connection.ReportingSettings.WindowsAuthentication)
            {
                builder.UserID = connection.ReportingSettings.UserName;
                builder.Password = SecureStringServices.SecureStringToString(connection.ReportingSettings.Password);
            }

            return builder.ConnectionString;
        }

        public static string TraceSqlConnection(string connectionString)
        {
            // Overrides any password in the parsed string with asterisks. Setting the key also
            // adds it when the input had none, so the output always shows a masked password.
            var connectionBuilder = new SqlConnectionStringBuilder
            {
                ConnectionString = connectionString,
                Password = @"******"
            };

            return connectionBuilder.ConnectionString;
        }
    }
}
