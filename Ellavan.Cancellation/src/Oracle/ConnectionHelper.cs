/*
 * Wraps one Oracle connection and answers questions about the server behind it: cluster mode,
 * instance and container names, version, session ids and the text for return codes. The
 * constructor opens the connection on a background thread, waits for it with a time limit, then
 * sets the session time zone, so every later query runs on a ready session. Most facts are fetched
 * once through RunQuery, which reads the first column of the first row, and kept in nullable cache
 * fields. Audit-settings managers receive this helper, and Dispose closes the shared connection.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using System.Threading;
using Ellavan.Cancellation.Oracle;
using Ellavan.Cancellation.Oracle.Knowledge;
using Ellavan.Cancellation.Oracle.Wrappers;
using Oracle.DataAccess.Client;

namespace Ellavan.Cancellation.Oracle
{
    internal class ConnectionHelper : IConnectionHelper, IDisposable
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>The .NET form of Oracle's 'YYYY-MM-DD HH24:MI:SS.FF' mask (QueryBuilder).</summary>
        internal const string TimestampParameterFormat = "yyyy'-'MM'-'dd' 'HH':'mm':'ss'.'fffffff";

        private readonly OracleConnection connection;
        /// <summary>
        /// Set only when IsUnifiedAuditExist first finds unified auditing; GetContainerName reads
        /// it back.
        /// </summary>
        private string unifiedAuditContainer;
        private string instance;
        /// <summary>
        /// Null in these caches means not yet queried, and each getter fills its field on first
        /// use.
        /// </summary>
        private bool? isUnifiedAuditExist;
        private bool? isCluster = null;
        private bool? isInstanceVersion12_2;
        private int? majorVersion;

        internal ConnectionHelper(string userName, string password, string host, int connectionTimeout = 60)
        {
            this.instance = string.Empty;
            var connectionString = new OracleConnectionStringBuilder()
            {
                DataSource = host,
                UserID = userName,
                Password = password,
                ConnectionTimeout = connectionTimeout
            };

            // A user name ending in AS SYSDBA connects with the SYSDBA privilege. For example,
            // 'sys AS SYSDBA' gives UserID 'sys ', which is everything before the suffix, and
            // DBAPrivilege SYSDBA.
            if (userName.EndsWith("AS SYSDBA", StringComparison.OrdinalIgnoreCase))
            {
                connectionString.UserID = userName.Substring(0, userName.IndexOf("AS SYSDBA", StringComparison.OrdinalIgnoreCase));
                connectionString.DBAPrivilege = "SYSDBA";
            }

            this.connection = new OracleConnection(connectionString.ConnectionString);
            this.connection.InfoMessage += Connection_InfoMessage;

            log.Debug("Trying to open connection asynchronously.");

            Exception connectionException = null;
            // Open runs on a background thread so the caller can bound the wait, and an open that
            // hangs does not keep the process alive. A failure is captured and wrapped so it can
            // be rethrown on the calling thread.
            var thread = new Thread((object o) => {
                try
                {
                    this.connection.Open();
                }
                catch (Exception ex)
                {
                    connectionException = new Exception("Open async connection", ex);
                    log.Error($"Error while trying to open connection: {ex}");
                }
            }) {
                IsBackground = true
            };

            thread.Start();
            // Success needs both a join within 61000 ms and an Open state. Otherwise the wrapped
            // open error is rethrown, or a TimeoutException when none was captured, for example
            // while the thread is still blocked.
            if (thread.Join(61000) && this.connection.State == ConnectionState.Open)
            {
                log.Info("Open connection asynchronously succeeded.");

                InitConnectionSession();
            } else {
                if (connectionException?.InnerException != null) throw connectionException;
                throw new TimeoutException();
            }
        }

        public string ResolveReturnCode(int returnCode)
        {
            // Positive codes are negated before the call, so 1031 becomes -1031, while zero and
            // negative codes pass unchanged. Bind :1 receives text and bind :2 a number.
            var sql = string.Format("BEGIN :1 := NW_RESOLVE_ERROR({0}); :2 := NW_RESOLVE_WARNING({0}); END;",
                returnCode > 0 ? -returnCode : returnCode);

            using (var command = this.connection.CreateCommand())
            {
                using (var returnValue = new OracleParameter(string.Empty, OracleDbType.Varchar2, 32000, string.Empty, ParameterDirection.Output))
                using (var returnMessage = new OracleParameter(string.Empty, OracleDbType.Decimal, ParameterDirection.Output))
                {
                    command.CommandText = sql;
                    command.CommandType = CommandType.Text;

                    command.Parameters.Add(returnValue);
                    command.Parameters.Add(returnMessage);

                    command.ExecuteNonQuery();

                    // Only the text from the first bind is returned; the numeric second bind is
                    // only logged.
                    var status = returnValue.Value.ToString();
                    log.Debug($"Value for {returnCode} is '{status}' (new status value = {returnMessage.Value})");

                    return status;
                }
            }
        }

        public IOracleAuditSettingsManager GetAuditSettingsManager(
            IEnumerable<OracleAuditObject> objectList,
            bool checkPermissions,
            bool hasUnifiedPrivileges)
        {
            return new OracleAuditSettingsManager(this, objectList, checkPermissions, hasUnifiedPrivileges);
        }

        public bool IsCluster()
        {
            if (!this.isCluster.HasValue)
            {
                this.isCluster = this.IsClusterInternal();
            }
            return this.isCluster.Value;
        }

        private bool IsClusterInternal()
        {
            var result = this.RunQuery("SELECT parallel FROM x$kccdi WHERE rownum = 1");
            // Cluster only when the first row's parallel column reads exactly YES. No row, or any
            // other value, gives false.
            return result != null && result.Equals("YES");
        }

        public bool IsUnifiedAuditExist()
        {
            if (!this.isUnifiedAuditExist.HasValue)
            {
                this.isUnifiedAuditExist = this.IsUnifiedExist();

                // The container name is fetched in the same first call, and only when unified
                // auditing exists.
                if (this.isUnifiedAuditExist.Value)
                {
                    this.unifiedAuditContainer = GetContainerNameInternal();
                }
            }

            return this.isUnifiedAuditExist.Value;
        }

        public string GetContainerName()
        {
            if (!this.IsUnifiedAuditExist())
            {
                // Servers without unified auditing, meaning major version below 12, report an
                // empty container name.
                return string.Empty;
            }

            return this.unifiedAuditContainer;
        }

        public string GetInstanceName()
        {
            if (this.instance.IsNullOrEmpty())
            {
                this.instance = this.GetInstanceNameInternal();
            }
            return instance;
        }

        public bool IsInstanceVersion12_2()
        {
            if (!this.isInstanceVersion12_2.HasValue)
            {
                // False is cached before parsing, so a version string that fails the pattern
                // throws only on the first call, and later calls return false.
                this.isInstanceVersion12_2 = false;
                var versionMatch = Regex.Match(connection.ServerVersion, @"(\d+)\.(\d+)\.(\d+)\.(\d+)\.(\d+)");
                if (versionMatch.Success)
                {
                    int dbVersionMajor = int.Parse(versionMatch.Groups[1].Value);
                    int dbVersionMinor = int.Parse(versionMatch.Groups[2].Value);
                    // The pattern needs five dot-separated numbers. For example, 12.2.0.1.0 gives
                    // true, 12.1.0.2.0 gives false, and 19.3.0.0.0 gives true.
                    if ((dbVersionMajor > 12) || ((dbVersionMajor == 12) && (dbVersionMinor >= 2)))
                    {
                        this.isInstanceVersion12_2 = true;
                    }
                }
                else {
                    throw new NotSupportedException("Can not parse DB server version");
                }
            }

            return this.isInstanceVersion12_2.Value;
        }

        public long GetCurrentSessionId()
        {
            // A missing row becomes BAD, which makes Convert.ToInt64 throw a FormatException
            // instead of returning a number.
            var result = this.RunQuery("SELECT SYS_CONTEXT ('USERENV', 'SID') as sessid FROM DUAL") ?? "BAD";
            return Convert.ToInt64(result);
        }

        public long GetCurrentUnifiedSessionId()
        {
            // Returns 0 when unified auditing is absent or the session id query yields nothing.
            if (this.IsUnifiedAuditExist())
            {
                var result = this.RunQuery("SELECT SYS_CONTEXT('USERENV', 'SESSIONID') FROM DUAL")?.Trim();
                if (!result.IsNullOrEmpty())
                {
                    return Convert.ToInt64(result);
                }
            }

            return 0;
        }

        public string RunQuery(string sql)
        {
            return this.RunQueryInternal(sql);
        }

        public IOracleDataReaderWrapper GetQueryResult(string sql)
        {
            IOracleDataReaderWrapper retval = null;

            log.Debug("GetQueryResult sql\n" + sql);

            using (OracleCommand cmd = new OracleCommand())
            {
                cmd.CommandText = sql;
                cmd.CommandType = CommandType.Text;
                cmd.Connection = this.connection;

                var reader = new OracleDataReaderWrapper(cmd.ExecuteReader());

                retval = reader;
            }

            return retval;
        }

        public void Dispose()
        {
            // Every query method runs on this one connection, so none of them can be used after
            // Dispose.
            this.connection?.Close();
            this.connection?.Dispose();
        }

        private string GetContainerNameInternal()
        {
            var containerName = this.RunQuery("SELECT SYS_CONTEXT('USERENV', 'CON_NAME') AS CONTAINER_NAME FROM DUAL");
            return containerName ?? string.Empty;
        }

        private string GetInstanceNameInternal()
        {
            // The name is upper-cased, and a query with no row falls back to ORCL.
            var instanceName = this.RunQuery("SELECT SYS_CONTEXT('USERENV','INSTANCE_NAME') AS INSTANCE_NAME FROM DUAL")?.ToUpperInvariant();

            if (instanceName == null)
                instanceName = "ORCL";

            return instanceName;
        }

        public int MajorVersion
        {
            get
            {
                if (this.majorVersion == null)
                {
                    // Keeps the leading digits of v$instance.version, so 19.0.0.0.0 gives 19.
                    // Empty or non-numeric output throws and leaves the cache unset, so the next
                    // read tries again.
                    string result = RunQuery("select regexp_replace(version, '^(\\d+).*', '\\1') from v$instance");
                    if (string.IsNullOrEmpty(result))
                    {
                        throw new Exception("Can't parse Oracle version: query returned empty result");
                    }

                    int majorNumber;
                    if (!int.TryParse(result, out majorNumber))
                    {
                        throw new Exception("Can't parse Oracle version: " + result + " is not a number");
                    }

                    this.majorVersion = majorNumber;
                }

                return this.majorVersion.Value;
            }
        }

        private bool IsUnifiedExist()
        {
            // Unified auditing is assumed from major version 12 on: 11 gives false, while 12 and
            // 19 give true.
            return MajorVersion >= 12;
        }

        private string RunQueryInternal(string sql)
        {
            string retval = null;

            using (OracleCommand cmd = new OracleCommand())
            {
                cmd.CommandText = sql;
                cmd.CommandType = CommandType.Text;
                cmd.Connection = this.connection;

                // Only the first column of the first row is read; no row gives null.
                using (OracleDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read() && reader.HasRows)
                    {
                        log.Debug(string.Format("RunQuery result: sql = {0}, result = {1}", sql, reader[0]));
                        // A DBNull in the first column becomes an empty string through ToString,
                        // not null.
                        retval = reader[0].ToString();
                    }
                }
            }

            return retval;
        }

        private void InitConnectionSession()
        {
            // Fixes the session time zone at offset zero. The constructor runs this right after
            // opening, before any other query.
            this.RunCommand("ALTER SESSION SET TIME_ZONE='-00:00'");
        }

        private void RunCommand(string sql)
        {
            int result;
            using (var command = new OracleCommand())
            {
                command.CommandText = sql;
                command.CommandType = CommandType.Text;
                command.Connection = this.connection;
                result = command.ExecuteNonQuery();
            }

            // result is the count that ExecuteNonQuery returns, and it is used only for logging.
            log.Debug($"RunCommand result: sql = {sql}, result = {result}");
        }

        private static void Connection_InfoMessage(object sender, OracleInfoMessageEventArgs e)
        {
            // Server info messages on the connection are only logged and never passed on to
            // callers.
            log.Info("InfoMessage: " + e.Message);
        }
    }
}
