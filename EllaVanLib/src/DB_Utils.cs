// Part of the product's EllaVanLib assembly, missing from the tree: the product settings read from the
// registry, as 011 Ellavan.ADA.Common.DB_Utils reads them (HKLM\SOFTWARE\Ellavan\<short product
// name>\<product>; under Mono the registry lives in $MONO_REGISTRY_PATH).
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace EllaVanLib
{
    public static class DB_Utils
    {
        /// <summary>The key HKLM\path\subKey (path alone when subKey is empty); null when it is missing (089).</summary>
        public static RegistryKey GetWorkedRegistryKey(string path, string subKey, bool writable)
        {
            return Registry.LocalMachine.OpenSubKey(string.IsNullOrEmpty(subKey) ? path : path + "\\" + subKey, writable);
        }

        /// <summary>The value; null when the key or value is missing, empty on a read error.</summary>
        public static object GetRegistryDBSetting(string product, string fullProductName, string settingName)
        {
            string shortName = fullProductName ?? string.Empty;
            if (shortName.StartsWith("Ellavan ", StringComparison.CurrentCultureIgnoreCase))
                shortName = shortName.Remove(0, 8);
            string path = "SOFTWARE\\Ellavan\\" + shortName + (string.IsNullOrEmpty(product) ? string.Empty : "\\" + product);
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path, false))
                    return key == null ? null : key.GetValue(settingName);
            }
            catch (Exception)
            {
                Trace.TraceError("Can't read '" + settingName + "' value from HKEY_LOCAL_MACHINE\\" + path);
                return string.Empty;
            }
        }
            /// <summary>Writes a number under the same key GetRegistryDBSetting reads (093, 027: the session-import switches).</summary>
        public static void SetRegistryDBSetting(string product, string fullProductName, string settingName, int value)
        {
            string shortName = fullProductName ?? string.Empty;
            if (shortName.StartsWith("Ellavan ", StringComparison.CurrentCultureIgnoreCase))
                shortName = shortName.Remove(0, 8);
            string path = "SOFTWARE\\Ellavan\\" + shortName + (string.IsNullOrEmpty(product) ? string.Empty : "\\" + product);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
                key.SetValue(settingName, value, RegistryValueKind.DWord);
        }

        /// <summary>Why the last CheckDBVersionBeforeSaveProductChanges refused the database; empty when it did not.</summary>
        public static string UncompatibleDB = string.Empty;

        // 156 (SQL Report Viewer): the report server address and a report data source's connection string.
        /// <summary>The report server address kept in the product's settings (ReportServer).</summary>
        public static string GetDBReportServer(string product, string fullProductName)
        {
            return Convert.ToString(GetRegistryDBSetting(product, fullProductName, "ReportServer"));
        }

        /// <summary>The connection string a report data source gets: the server and database, the credentials set apart.</summary>
        public static string GetConnectionString(string server, string database)
        {
            System.Data.SqlClient.SqlConnectionStringBuilder builder = new System.Data.SqlClient.SqlConnectionStringBuilder();
            builder.DataSource = server;
            builder.InitialCatalog = database;
            return builder.ConnectionString;
        }

        /// <summary>
        /// The connection string of a product's reporting database, from the settings GetRegistryDBSetting
        /// reads under the product's key (093, 027): SQLServer, DataBase, IntegratedSecurity, User, Password.
        /// </summary>
        public static string GetDBConnectString(string product, string fullProductName)
        {
            System.Data.SqlClient.SqlConnectionStringBuilder builder = new System.Data.SqlClient.SqlConnectionStringBuilder();
            builder.DataSource = Convert.ToString(GetRegistryDBSetting(product, fullProductName, "SQLServer"));
            builder.InitialCatalog = Convert.ToString(GetRegistryDBSetting(product, fullProductName, "DataBase"));
            builder.IntegratedSecurity = Convert.ToInt32(GetRegistryDBSetting(product, fullProductName, "IntegratedSecurity") ?? 1) != 0;
            if (!builder.IntegratedSecurity)
            {
                builder.UserID = Convert.ToString(GetRegistryDBSetting(product, fullProductName, "User"));
                builder.Password = Convert.ToString(GetRegistryDBSetting(product, fullProductName, "Password"));
            }
            return builder.ConnectionString;
        }

        private static string ConnectString(string server, string database, bool isIntegrated, string user, string password)
        {
            System.Data.SqlClient.SqlConnectionStringBuilder builder = new System.Data.SqlClient.SqlConnectionStringBuilder { DataSource = server, InitialCatalog = database, IntegratedSecurity = isIntegrated };
            if (!isIntegrated)
            {
                builder.UserID = user;
                builder.Password = password;
            }
            return builder.ConnectionString;
        }

        /// <summary>Opens a connection to the SQL Server; throws when it can't be reached.</summary>
        public static void ConnectSQLServer(string server, bool isIntegrated, string user, string password)
        {
            using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(ConnectString(server, "master", isIntegrated, user, password)))
                connection.Open();
        }

        public static bool DatabaseExists(string server, string database, bool isIntegrated, string user, string password)
        {
            using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(ConnectString(server, "master", isIntegrated, user, password)))
            using (System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand("SELECT COUNT(*) FROM sys.databases WHERE name = @name", connection))
            {
                command.Parameters.AddWithValue("@name", database ?? string.Empty);
                connection.Open();
                return Convert.ToInt32(command.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// Whether the reporting database may take the product's changes. The product's version table is
        /// not in the tree, so no database is known to be compatible: false, with the reason in UncompatibleDB.
        /// </summary>
        public static bool CheckDBVersionBeforeSaveProductChanges(int dbProductCode, string productCode, string server, string database, string user, string password, bool isIntegrated)
        {
            ConnectSQLServer(server, isIntegrated, user, password);
            UncompatibleDB = "The version of database '" + database + "' can't be checked for product " + productCode + ".";
            return false;
        }
    }
}
