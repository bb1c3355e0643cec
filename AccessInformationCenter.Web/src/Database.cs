// Opens the AccessInformationCenter database (SQL Server) named by the connection string of
// AccessInformationCenter.config, for the digest and the expired-access removal.
using System.Data.SqlClient;
using AccessInformationCenter.Model;

namespace AccessInformationCenter.Web
{
    internal static class Database
    {
        public const string TableName = "AccessRequest";
        public const string StatusPending = "Pending";
        public const string StatusGranted = "Granted";
        public const string StatusExpired = "Expired";

        public static SqlConnection Open()
        {
            var connection = new SqlConnection(ConfigurationFile.ConnectionString);
            connection.Open();
            return connection;
        }
    }
}
