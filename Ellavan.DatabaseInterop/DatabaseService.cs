// Part of Ellavan.DatabaseInterop, missing from the tree and written from its callers
// (042 and 161 DatabaseValidator, 011 DBReporting.DatabaseValidator).
using System;
using System.Data.SqlClient;

namespace Ellavan.DatabaseInterop
{
    /// <summary>
    /// The reporting database on one SQL Server instance, reached with Windows authentication or
    /// with the given SQL login.
    /// </summary>
    public class DatabaseService
    {
        private readonly string _sqlServer;
        private readonly bool _integratedSecurity;
        private readonly string _user;
        private readonly string _password;

        public DatabaseService(string sqlServer, bool integratedSecurity, string user, string password)
        {
            _sqlServer = sqlServer;
            _integratedSecurity = integratedSecurity;
            _user = user;
            _password = password;
        }

        /// <summary>
        /// Throws when the schema version stored in the database (DatabaseVersionInfo, read the way
        /// the SitLib database operators read it) is not the version the collector expects.
        /// </summary>
        public void ValidateDatabaseVersion(string database, int expectedVersion)
        {
            int version = -1;
            using (var connection = new SqlConnection(CreateConnectionString(database)))
            using (var command = new SqlCommand("select Anchor from DatabaseVersionInfo", connection))
            {
                connection.Open();
                // -1 stands for no row or a value that is not a number.
                if (command.ExecuteScalar() is int anchor)
                    version = anchor;
            }

            if (version != expectedVersion)
                throw new InvalidOperationException(string.Format(
                    "The database '{0}' on '{1}' has version {2}, but version {3} is expected.",
                    database, _sqlServer, version, expectedVersion));
        }

        private string CreateConnectionString(string database)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = _sqlServer,
                InitialCatalog = database,
                IntegratedSecurity = _integratedSecurity
            };
            if (!_integratedSecurity)
            {
                builder.UserID = _user;
                builder.Password = _password;
            }
            return builder.ConnectionString;
        }
    }
}
