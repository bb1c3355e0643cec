/*
 * Builds SQL Server connection strings with SqlConnectionStringBuilder. Both public overloads go
 * through one private helper and differ only in whether SQL credentials are passed. The result is
 * the builder's ToString output.
 */
using System.Data.SqlClient;

namespace Ellavan.Common.SitLib.Upload.Importer
{
    public static class ConnectionStringBuilder
    {
        public const string ApplicationName = @"Ellavan Auditor";
        public static string Build(string sqlServer, string dataBase, string applicationName)
        {
            // Passing null as the user name makes the helper choose Windows integrated security.
            return ConnectionBuilderSql(sqlServer, dataBase, applicationName, null, null).ToString();
        }
        public static string Build(string sqlServer, string dataBase, string applicationName, string sqlUserName, string sqlPassword)
        {
            return ConnectionBuilderSql(sqlServer, dataBase, applicationName, sqlUserName, sqlPassword).ToString();
        }

        private static SqlConnectionStringBuilder ConnectionBuilderSql(string sqlServer, string dataBase, string applicationName, string sqlUserName, string sqlPassword)
        {
            var cbld = new SqlConnectionStringBuilder();
            cbld.DataSource = sqlServer;
            cbld.InitialCatalog = dataBase;
            cbld.ApplicationName = applicationName;
            // Only null selects integrated security, and the password is then ignored. Any
            // non-null user name, even an empty one, switches to SQL authentication with the given
            // password.
            if (sqlUserName == null)
            {
                cbld.IntegratedSecurity = true;
            }
            else
            {
                cbld.IntegratedSecurity = false;
                cbld.UserID = sqlUserName;
                cbld.Password = sqlPassword;
            }
            return cbld;
        }
    }
}
