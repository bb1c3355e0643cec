/*
 * Wraps one provider-neutral connection and one reusable command, both created from a
 * DbProviderFactory chosen by provider name. Each operation (PerformOperation, PerformOperation2,
 * ExecuteStoredProcedure) first calls OpenConnection, which reopens a closed or broken connection,
 * sets READ UNCOMMITTED, and resends the deadlock priority only when the sessionChanged flag is
 * set. The single command is shared state: every method clears its parameters and overwrites its
 * text and type before running, so calls on one instance must not overlap. For SQL Server
 * connections, server info messages are passed on to TraceEvent subscribers.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using Ellavan.Common.SitLib.Upload.Properties;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    public class CommonDatabaseOperator : ICommonDatabaseOperator, IDisposable
    {
        protected readonly string spExecuteSql = "exec sp_ExecuteSQL @stmt";



        protected int connectionTimeout;

        public event TraceEventHandler TraceEvent;
        /// <summary>
        /// Kept within [-10, 10] by the DeadlockPriority setter; its default of 0 is what the first
        /// OpenConnection sends.
        /// </summary>
        protected int deadlockPriority;

        /// <summary>
        /// Chains to the protected constructor first, so the OperationTimeout assignment replaces
        /// the 1800-second default set there; for example, operationTimeout 60 leaves
        /// CommandTimeout at 60.
        /// </summary>
        public CommonDatabaseOperator(string sProvider, string sConnectionString, int connectionTimeout, int operationTimeout)
            : this(sProvider, sConnectionString)
        {
            OperationTimeout = operationTimeout;
            this.connectionTimeout = connectionTimeout;
        }



        #region Constructors

        /// <summary>
        /// Starts true so the first OpenConnection sends the deadlock priority; it is set again
        /// whenever the connection is opened or the priority value changes.
        /// </summary>
        private bool sessionChanged = true;

        /// <summary>
        /// Builds the connection and the command but does not open the connection; OpenConnection
        /// does that on first use.
        /// </summary>
        protected CommonDatabaseOperator(string sProvider, string sConnectionString)
        {
            dbFactory = DbProviderFactories.GetFactory(sProvider);
            dbConnection = dbFactory.CreateConnection();


            // The cast yields null for any provider other than SqlClient, so info-message
            // forwarding is wired only for SQL Server.
            var sqlConnection = dbConnection as SqlConnection;
            if (sqlConnection != null)
            {
                sqlConnection.InfoMessage += SqlConnection_InfoMessage;
                // Events are not raised in case if error occures even
                // though error level = 0.
                sqlConnection.FireInfoMessageEventOnUserErrors = true;
            }

            dbConnection.ConnectionString = sConnectionString;
            dbCommand = dbFactory.CreateCommand();
            // Default command timeout of 1800 seconds, used unless the public constructor or
            // OperationTimeout changes it.
            dbCommand.CommandTimeout = 1800;
            dbCommand.Connection = dbConnection;
            connectionString = sConnectionString;
        }

        #endregion

        #region Properties

        public int OperationTimeout
        {
            get
            {
                // Reports 0 when there is no command, and the setter then ignores the value.
                return dbCommand != null ? dbCommand.CommandTimeout : 0;
            }
            set
            {
                if (dbCommand != null)
                {
                    dbCommand.CommandTimeout = value;
                }
            }
        }

        private void SqlConnection_InfoMessage(object sender, SqlInfoMessageEventArgs e)
        {
            RaiseTraceEvent(e);
        }

        /// <summary>
        /// Virtual so subclasses can intercept trace data; the null check skips the call when
        /// nobody has subscribed.
        /// </summary>
        protected virtual void RaiseTraceEvent(object data)
        {
            if (TraceEvent != null)
            {
                TraceEvent(this, data);
            }
        }

        public int DeadlockPriority
        {
            get
            {
                return this.deadlockPriority;
            }
            set
            {
                // Values outside [-10, 10] throw; for example, 11 fails here and leaves the stored
                // priority unchanged.
                if (value < -10 || value > 10)
                {
                    throw new ArgumentOutOfRangeException(
                          "value", value, null);
                }

                // Setting the same value again leaves sessionChanged alone, so no extra SET
                // statement is sent on the next open.
                if (this.deadlockPriority != value)
                {
                    this.deadlockPriority = value;
                    this.sessionChanged = true;
                }
            }
        }

        protected DbProviderFactory dbFactory = null;
        protected DbConnection dbConnection = null;
        protected DbCommand dbCommand = null;

        protected string connectionString = null;

        #endregion


        #region public methods

        /// <summary>
        /// A Broken connection is closed first so that it can be opened again. A fresh open marks
        /// the session as changed, because the new session does not carry earlier SET options. The
        /// isolation level is sent on every call, while the deadlock priority is sent only when it
        /// has changed.
        /// </summary>
        public void OpenConnection()
        {
            if (dbConnection.State == ConnectionState.Broken)
                dbConnection.Close();

            if (dbConnection.State != ConnectionState.Open)
            {
                dbConnection.Open();
                this.sessionChanged = true;
            }

            SetTransactionIsolationLevel("READ UNCOMMITTED");
            SetDeadLockPriority();
        }

        /// <summary>
        /// The level text is appended directly to the statement; OpenConnection passes READ
        /// UNCOMMITTED.
        /// </summary>
        protected void SetTransactionIsolationLevel(string level)
        {
            this.dbCommand.Parameters.Clear();
            this.dbCommand.CommandText = "SET TRANSACTION ISOLATION LEVEL " + level;
            this.dbCommand.CommandType = CommandType.Text;
            this.dbCommand.ExecuteNonQuery();
        }

        protected void SetDeadLockPriority()
        {
            if (!this.sessionChanged)
            {
                // In case if session property values have not been changed
                // there is not necessary to call this command.
                return;
            }

            dbCommand.Parameters.Clear();
            // For example, a priority of -5 produces the statement "set deadlock_priority -5".
            dbCommand.CommandText = String.Format("set deadlock_priority {0}", deadlockPriority);
            dbCommand.CommandType = CommandType.Text;
            dbCommand.ExecuteNonQuery();
            // The flag is cleared only after the statement succeeds, so if it throws, the next
            // OpenConnection sends it again.
            this.sessionChanged = false;
        }

        public void CloseConnection()
        {
            if (dbConnection.State != ConnectionState.Closed)
                dbConnection.Close();
        }

        public virtual DbConnection Connection
        {
            get { return dbConnection; }
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Runs the script as plain command text on the shared command after making sure the
        /// session is open and configured.
        /// </summary>
        protected void PerformOperation(string script)
        {
            OpenConnection();
            dbCommand.Parameters.Clear();
            dbCommand.CommandText = script;
            dbCommand.CommandType = CommandType.Text;
            dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Unlike PerformOperation, this passes the script as a string parameter to sp_ExecuteSQL,
        /// so it runs as a nested batch rather than as the command text itself.
        /// </summary>
        protected void PerformOperation2(string script)
        {
            OpenConnection();
            // The text calls sp_ExecuteSQL; the single string parameter named @stmt carries the
            // script.
            dbCommand.CommandText = spExecuteSql;
            dbCommand.CommandType = CommandType.Text;
            dbCommand.Parameters.Clear();

            var param = dbFactory.CreateParameter();
            param.ParameterName = "@stmt";
            param.DbType = DbType.String;
            param.Direction = ParameterDirection.Input;
            param.Value = script;
            dbCommand.Parameters.Add(param);

            dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Drops temporary table.
        /// </summary>
        /// <param name="tableName">Temporary table name.</param>
        public virtual void DropTempTable(string tableName)
        {
            PerformOperation(String.Format("drop table {0}", tableName));
        }

        protected void DropTableIfExists(string tableName)
        {
            // Resources.Drop_If_Exists is a format string whose {0} receives the table name; the
            // invariant culture keeps the formatting independent of the machine's locale.
            PerformOperation(String.Format(
                CultureInfo.InvariantCulture, Resources.Drop_If_Exists, tableName));
        }

        /// <summary>
        /// Stops the running statement and then disposes the shared command. ConfCommonManager
        /// calls this from a thread-pool callback when its cancellation token is signalled.
        /// </summary>
        public virtual void Cancel()
        {
            dbCommand.Cancel();
            dbCommand.Dispose();
        }

        protected void ExecuteStoredProcedure(string procedure)
        {
            OpenConnection();
            dbCommand.Parameters.Clear();
            dbCommand.CommandText = procedure;
            dbCommand.CommandType = CommandType.StoredProcedure;
            dbCommand.ExecuteNonQuery();
        }

        #endregion

        #region IDisposable Members

        private bool mIsDisposed = false;

        /// <summary>
        /// The mIsDisposed flag makes repeated calls do nothing. With disposing false, the object
        /// is only marked as disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!mIsDisposed)
            {
                if (disposing)
                {
                    dbCommand.Dispose();
                    CloseConnection();
                }
                mIsDisposed = true;
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Runs the managed cleanup path; later calls return without touching the command or
        /// connection.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        #endregion
    }
}
