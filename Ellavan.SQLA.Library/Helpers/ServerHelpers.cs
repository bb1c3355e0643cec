// Part of Ellavan.SQLA.Library, written from its callers (153 SnapshotCollector): the server checks of the SQL Server collector
// were lost. The query below is new and takes its value as a parameter.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using Ellavan.SQLA.Library.DatabaseManagment;

namespace Ellavan.SQLA.Library.Helpers
{
    public static class ServerInfoHelper
    {
        /// <summary>Whether the account the factory connects as is a member of the sysadmin server role.</summary>
        public static bool IsUserInAdminRole(string server, ConnectionFactory factory)
        {
            using (SqlConnection connection = factory.CreateConnection(server))
            using (var command = new SqlCommand("SELECT IS_SRVROLEMEMBER(@role)", connection))
            {
                command.Parameters.Add("@role", SqlDbType.NVarChar, 128).Value = "sysadmin";
                object result = command.ExecuteScalar();
                return result != null && !(result is DBNull) && Convert.ToInt32(result) == 1;
            }
        }
    }

    public static class WinServerValidator
    {
        /// <summary>Throws when the computer name does not resolve (looked up under runAs).</summary>
        public static void Validate(string computerName, Action<Action> runAs)
        {
            if (string.IsNullOrEmpty(computerName))
                throw new ArgumentNullException(nameof(computerName));
            runAs(() => Dns.GetHostEntry(computerName));
        }
    }

    /// <summary>The first version of each SQL Server release the collector gates jobs on.</summary>
    public static class SQLVersions
    {
        public static readonly Version SQL_2005 = new Version(9, 0);
        public static readonly Version SQL_2012 = new Version(11, 0);
        public static readonly Version SQL_2016 = new Version(13, 0);
        public static readonly Version SQL_2019 = new Version(15, 0);
    }

    public static class ServerFileHelper
    {
        /// <summary>Separates the server mask from the rest of an omit-list entry ("mask\value").</summary>
        public const char PathDelimiter = '\\';
    }
}
