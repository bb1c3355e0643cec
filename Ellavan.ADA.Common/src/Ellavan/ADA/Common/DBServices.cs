/*
 * Static helpers for SQL Server databases: building connection strings, checking that a database
 * exists and has the expected objects and version, and running an upgrade script. Every connection
 * string comes from GetConnectionString, and every command takes its timeout from one shared
 * ConnectionTimeoutSettings instance. The private checks accept a connection and open it when
 * needed, while their string-argument overloads open and dispose a connection of their own.
 * Upgrades are serialised through a named mutex built from MUTEX_NAME_PREFIX and the database
 * name, and failures inside them are traced, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;

using Ellavan.Common.Services;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.StateInTimeUpload;

using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Properties;

namespace Ellavan.ADA.Common
{
    public partial class DBServices
    {
        public const string DBVERSION_TABLE_NAME = "[dbo].[DBVersion]";
        /// <summary>
        /// Shared by every method: ConnectionTimeout goes into connection strings, OperationTimeout
        /// into each command's CommandTimeout.
        /// </summary>
        private static IDatabaseTimeout _databaseTimeout = new ConnectionTimeoutSettings();

        #region methods

        /// <summary>
        /// User name and password are written only for SQL authentication; with integrated security
        /// they are ignored even when supplied.
        /// </summary>
        public static string GetConnectionString(string server, string databaseName, bool bIntegrated, string username, string password)
        {
            SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder();
            csb.DataSource = server;
            csb.InitialCatalog = databaseName;
            csb.IntegratedSecurity = bIntegrated;
            if (!bIntegrated)
            {
                csb.UserID = username;
                csb.Password = password;
            }
            csb.ConnectTimeout = _databaseTimeout.ConnectionTimeout;
            csb.ApplicationName = UntranslatableRes.SqlConnectionAppName;
            return csb.ConnectionString;
        }

        /// <summary>
        /// Checks existence against master first, so a missing database is reported as
        /// DatabaseNotExistsException rather than as an error from opening the connection.
        /// Otherwise it returns CheckStructure's answer.
        /// </summary>
        public static bool CheckDatabaseStructure(string server, string databaseName, bool bIntegrated, string username,
            string password, int databaseVersion)
        {
            bool retVal = false;

            if (DatabaseExists(server, databaseName, bIntegrated, username, password))
            {
                int timeout = _databaseTimeout.OperationTimeout;

                // connect to database
                using (SqlConnection sqlConnection = new SqlConnection(GetConnectionString(server, databaseName, bIntegrated, username, password)))
                {
                    // open database connection first
                    sqlConnection.Open();

                    retVal = CheckStructure(sqlConnection, databaseName, databaseVersion, timeout);
                }
            }
            else
            {
                throw new DatabaseNotExistsException(String.Format(UntranslatableRes.strSqlErrorDatabaseDoesNotExists, databaseName, server));
            }

            return retVal;
        }

        /// <summary>
        /// Returns true only when the stored version is non-zero and at least the required one.
        /// With 5 required, a stored 7 gives true and a stored 4 or 0 gives false. A database that
        /// fails IsADAStructure throws IncompatibleDatabaseException instead of returning false.
        /// </summary>
        private static bool CheckStructure(SqlConnection sqlConnection, string databaseName, int databaseVersion, int timeout)
        {
            bool retVal = false;
            if (sqlConnection.State != ConnectionState.Open)
                sqlConnection.Open();

            if (IsADAStructure(sqlConnection, timeout))
            {
                int databaseVer = GetDatabaseVersion(sqlConnection, timeout);
                Trace.TraceInformation(@"Database structure version: " + databaseVer);
                // The -1 that GetDatabaseVersion returns for an empty result counts as too old
                // whenever the required version is zero or more.
                retVal = (databaseVer != 0 && (databaseVer >= databaseVersion));
            }
            else
            {
                throw new IncompatibleDatabaseException(String.Format(Ellavan.ADA.Common.Properties.Resources.STR_DB_CONTAINS_ALIENS_DATA,
                    databaseName, UntranslatableRes.strSqlCollectorSchemaName));
            }
            return retVal;
        }

        private static bool IsADAStructure(string server, string databaseName, bool bIntegrated,
            string username, string password)
        {
            using (SqlConnection sqlConnection = new SqlConnection(GetConnectionString(server, databaseName, bIntegrated, username, password)))
            {
                sqlConnection.Open();
                return IsADAStructure(sqlConnection, _databaseTimeout.OperationTimeout);
            }
        }
        
        /// <summary>
        /// Runs the resource query with the nameProc parameter and treats any returned row as a
        /// match; the content of the rows is never read.
        /// </summary>
        private static bool IsADAStructure(SqlConnection sqlConnection, int timeout)
        {
            bool retVal = false;

            if (sqlConnection.State != ConnectionState.Open)
                sqlConnection.Open();

            using (SqlCommand sqlCommand = sqlConnection.CreateCommand())
            {
                sqlCommand.CommandText = UntranslatableRes.strSqlProcExistsRequest;
                sqlCommand.CommandTimeout = timeout;
                sqlCommand.Parameters.AddWithValue("nameProc", UntranslatableRes.strSqlUpdateDatabaseVersion);

                using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                {
                    retVal = dataReader.HasRows;
                }
            }
            return retVal;
        }

        private static Dictionary<int, string> GetScriptList(string server, string databaseName, bool bIntegrated,
            string username, string password)
        {
            using (SqlConnection sqlConnection = new SqlConnection(GetConnectionString(server, databaseName, bIntegrated, username, password)))
            {
                sqlConnection.Open();
                return GetScriptList(sqlConnection, _databaseTimeout.OperationTimeout);
            }
        }

        /// <summary>
        /// Maps the first column, converted to int, to the second column as text. A row whose key
        /// cannot be converted, or repeats an earlier key, is traced and skipped, so for a
        /// duplicate key the first row wins.
        /// </summary>
        private static Dictionary<int, string> GetScriptList(SqlConnection sqlConnection, int timeout)
        {
            Dictionary<int, string> dict = new Dictionary<int, string>();

            if (sqlConnection.State != ConnectionState.Open)
                sqlConnection.Open();

            using (SqlCommand sqlCommand = sqlConnection.CreateCommand())
            {
                sqlCommand.CommandText = String.Format(UntranslatableRes.strSqlCallProcedure, UntranslatableRes.strSqlGetScriptList);
                sqlCommand.CommandTimeout = timeout;

                using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        object scriptKey = dataReader.GetValue(0);
                        object scriptValue = dataReader.GetValue(1);

                        try
                        {
                            dict.Add(Convert.ToInt32(scriptKey), scriptValue.ToString());
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError("GetScriptList(): key=\"{0}\" exception=\"{1}\"",
                                scriptKey.ToString(), ex.ToString());
                        }
                    }
                }
            }

            return dict;
        }

        private static int GetDatabaseVersion(string server, string databaseName, bool bIntegrated, string username,
            string password)
        {
            using (SqlConnection sqlConnection = new SqlConnection(GetConnectionString(server, databaseName, bIntegrated, username, password)))
            {
                sqlConnection.Open();

                return GetDatabaseVersion(sqlConnection, _databaseTimeout.OperationTimeout);
            }
        }

        /// <summary>
        /// Returns -1 when the call yields no rows; otherwise only the first column of the first
        /// row is read. A null value there makes Convert.ToInt32 throw, and nothing here catches
        /// it.
        /// </summary>
        private static int GetDatabaseVersion(SqlConnection sqlConnection, int timeout)
        {
            int result = -1;

            if (sqlConnection.State != ConnectionState.Open)
                sqlConnection.Open();

            using (SqlCommand sqlCommand = sqlConnection.CreateCommand())
            {
                sqlCommand.CommandText = String.Format(UntranslatableRes.strSqlCallProcedure, UntranslatableRes.strSqlGetDatabaseVerion);
                sqlCommand.CommandTimeout = timeout;

                using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                {
                    if (dataReader.HasRows)
                    {
                        dataReader.Read();
                        result = Convert.ToInt32(dataReader.GetValue(0));
                    }
                }
            }

            return result;
        }
        #endregion

        #region operations

        /// <summary>
        /// Connects to master because the target database may not exist; any row from the resource
        /// query means it does. If the server cannot be reached, the exception propagates instead
        /// of the method returning false.
        /// </summary>
        public static bool DatabaseExists(string server, string databaseName, bool bIntegrated, string username, string password)
        {
            bool retVal = false;

            using (SqlConnection sqlConn = new SqlConnection(GetConnectionString(server, @"master", bIntegrated, username, password)))
            {
                sqlConn.Open();

                using (SqlCommand sqlCommand = sqlConn.CreateCommand())
                {
                    sqlCommand.CommandText = UntranslatableRes.strSqlDatabaseExistsRequest;
                    sqlCommand.CommandTimeout = _databaseTimeout.OperationTimeout;
                    sqlCommand.Parameters.AddWithValue("dbName", databaseName);

                    using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                    {
                        retVal = dataReader.HasRows;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Runs the upgrade only when CheckStructure reports an old or unversioned database.
        /// IncompatibleDatabaseException from that check is not caught and reaches the caller. A
        /// failure during the upgrade is only traced, so a normal return does not prove the
        /// database is current.
        /// </summary>
        public static void CheckAndUpgradeDatabase(SqlConnection connection, string databaseName,
            int databaseVersion, string scriptPath)
        {
            bool checkResult = true;
            int timeout = _databaseTimeout.OperationTimeout;
            // An already open connection is used as it is; only a Closed or Broken one is opened
            // here.
            if (connection.State == ConnectionState.Closed || connection.State == ConnectionState.Broken)
            {
                connection.Open();
            }
            try
            {
                checkResult = CheckStructure(connection, databaseName, databaseVersion, timeout);
            }
            catch (DatabaseNotExistsException)
            {
                checkResult = false;
            }
            if (!checkResult)
            {
                // Built the same way as in UpgradeDatabase, so the two methods exclude each other
                // for the same database name.
                string databaseWaitHundleName = $@"{MUTEX_NAME_PREFIX}{databaseName}";
                try
                {
                    var dataBaseMutex = SynchronizationHelper.CreateAllowEveryoneMutex(SynchronizationHelper.CreateGlobalWaitHandleName(databaseWaitHundleName));
                    try
                    {
                        try
                        {
                            // Waits with no timeout, so a holder that never releases the mutex
                            // blocks this call.
                            dataBaseMutex.WaitOne();
                        }
                        catch (System.Threading.AbandonedMutexException)
                        {
                            // Ownership passes to this thread even when the previous holder abandoned the mutex.
                        }
                        // The mutex is released even if the script throws.
                        try
                        {
                            RunDatabaseUpgradeScripts(connection, timeout, scriptPath);
                        }
                        finally
                        {
                            dataBaseMutex.ReleaseMutex();
                        }
                        checkResult = true;
                    }
                    finally
                    {
                        // Closes the handle after the release, whether or not the script
                        // succeeded.
                        dataBaseMutex?.Dispose();
                    }
                }
                catch (Exception exc)
                {
                    Trace.TraceError(UntranslatableRes.STR_UPGRADE_DB_ERR_MSG, databaseName, exc.Message, exc.StackTrace);
                }
            }
        }

        /// <summary>
        /// Runs the script with no version check. The connection is opened only after the mutex is
        /// held, and any error, including a failed open, is only traced.
        /// </summary>
        public static void UpgradeDatabase(string server, string databaseName, bool bIntegrated, string username, string password, string scriptPath)
        {
            string connectionString = GetConnectionString(server, databaseName, bIntegrated, username, password);
            string databaseWaitHundleName = $@"{MUTEX_NAME_PREFIX}{databaseName}";
            try
            {
                using (var dataBaseMutex = SynchronizationHelper.CreateAllowEveryoneMutex(SynchronizationHelper.CreateGlobalWaitHandleName(databaseWaitHundleName)))
                {
                    try
                    {
                        dataBaseMutex.WaitOne();
                    }
                    catch (System.Threading.AbandonedMutexException)
                    {
                        // Ownership passes to this thread even when the previous holder abandoned the mutex.
                    }
                    try
                    {
                        using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                        {
                            // open database connection first
                            sqlConnection.Open();

                            RunDatabaseUpgradeScripts(sqlConnection, _databaseTimeout.OperationTimeout, scriptPath);
                        }
                    }
                    finally
                    {
                        // ReleaseMutex runs before the using block disposes the handle; it needs
                        // this thread to own the mutex at that point.
                        dataBaseMutex.ReleaseMutex();
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.TraceError(UntranslatableRes.STR_UPGRADE_DB_ERR_MSG, databaseName, exc.Message, exc.StackTrace);
            }
        }

        /// <summary>
        /// The whole file becomes one command text executed in one call. SqlCommand sends it as a
        /// single batch, so GO separators understood by SQL client tools are not honoured.
        /// </summary>
        private static void RunDatabaseUpgradeScripts(SqlConnection sqlConnection, int timeout, string scriptPath)
        {
            if (sqlConnection.State != ConnectionState.Open)
                sqlConnection.Open();

            using (SqlCommand sqlCommand = sqlConnection.CreateCommand())
            {
                // A missing or unreadable path throws here, before anything runs, and reaches the
                // calling upgrade method, which traces it.
                using (var rdr = new StreamReader(System.IO.File.OpenRead(scriptPath)))
                {
                    sqlCommand.CommandText = rdr.ReadToEnd();
                }
                sqlCommand.CommandTimeout = timeout;
                sqlCommand.ExecuteNonQuery();
            }
        }

        #endregion
    }
}
