/*
 * Runs the collector database's stored procedures and SQL templates for sessions, items, object
 * properties and types, computers, privileges and hidden configuration objects, all through one
 * ADO.NET provider connection and one reused command. Every operation first calls OpenConnection,
 * which opens the connection if needed, sends the session context and applies any pending deadlock
 * priority using that same command. The operation then overwrites the command's text, type and
 * parameters and executes it. Results come back through @CTXID output parameters, scalars, readers
 * or data adapters, and missing values become 0, -1, DateTime.MinValue or empty collections. Text
 * statements are SQLStatements templates filled by string.Format, and some string arguments first
 * pass through EscapeSqlLiteral.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    public partial class DatabaseOperator : IDatabaseOperator, IDisposable
    {
        /// <summary>
        /// Connection timeout passed to the public constructor and stored as given; the command
        /// timeout is handled separately through OperationTimeout.
        /// </summary>
        private int m_connectionTimeout;
        /// <summary>
        /// Priority sent with SET DEADLOCK_PRIORITY. It starts at 0 and the property setter keeps
        /// it within -10..10.
        /// </summary>
        private int m_deadlockPriority;
        /// <summary>
        /// True while the stored priority has not yet been sent on the current connection. Because
        /// it starts true, the first OpenConnection sends the priority even when it is still the
        /// default 0.
        /// </summary>
        private bool m_deadlockVarPending = true;
        /// <summary>
        /// Guards Dispose(bool), so a second Dispose call changes nothing.
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// Seven fractional digits keep full tick precision. K appends "Z" for a Utc-kind value, an
        /// offset for Local and nothing for Unspecified. FormatUtcDateTime and
        /// UpdateSessionDateTime use this format to place dates inside SQL text.
        /// </summary>
        private static readonly string DateTimeFormat = "yyyy-MM-dd HH:mm:ss.fffffffK";

        #region members
        /// <summary>
        /// Created from the provider invariant name. Connection, command, parameters and data
        /// adapters all come from it, so no provider-specific type appears in this code.
        /// </summary>
        protected DbProviderFactory dbFactory;
        /// <summary>
        /// The single connection that every operation opens through OpenConnection. It is closed
        /// only by CloseConnection or Dispose.
        /// </summary>
        protected DbConnection dbConnection;
        /// <summary>
        /// The one command reused by every operation, including the session-context and deadlock
        /// statements. Each call rewrites its text, type and parameters, so two calls overlapping
        /// on one instance would overwrite each other's settings.
        /// </summary>
        protected DbCommand dbCommand;
        /// <summary>
        /// Copy of the connection string exactly as passed in.
        /// </summary>
        protected string connectionString;
        #endregion

        #region stored procedures
        /// <summary>
        /// Names in this region become CommandText with CommandType.StoredProcedure. They are
        /// schema-qualified and must match the database object names character for character.
        /// </summary>
        protected readonly string spAddItem = @"dbo.CollectorAdd_item";
        protected readonly string spGetItem = @"dbo.CollectorGetItem";
        protected readonly string spRemoveObject = @"dbo.CollectorRemoveObject";
        protected readonly string spDeleteSession = @"dbo.CollectorDeleteSession_by_z_session";
        protected readonly string spUpdateOrganizationUnitPaths = @"dbo.CollectorUpdateOU_path";
        protected readonly string spUpdateMembersPaths = @"dbo.CollectorUpdateMembers_path";
        protected readonly string spAddObjectPropertyReturnId = @"dbo.CollectorAdd_object_property";
        protected readonly string spAddObjectTypeReturnId = @"dbo.CollectorAdd_object_type";
        protected readonly string spDeleteMembersOfLists = @"dbo.CollectorDeleteMembersOfLists";
        protected readonly string spSafeAddObjectReturnId = @"dbo.CollectorSafeAddObject";
        protected readonly string spRemoveMultiPropertyValues = @"dbo.CollecotrRemove_multi_property_values";
        protected readonly string spAddMultiPropertyValue = @"dbo.CollecotrRemove_add_multi_property_value";
        protected readonly string spGetObjectsMaxIds = @"dbo.CollectorObjectsMaxIds_by_z_session";
        protected readonly string spGetPropertyValuesMaxIds = @"dbo.CollectorGetPropvaluesMaxIds_by_z_session";
        protected readonly string spAddObjectComputerReturnId = @"dbo.CollectorAdd_object_computer";
        protected readonly string spInitBulkOperation = @"dbo.CollectorInitBulkOperation";
        protected readonly string spEndBulkOperation = @"dbo.CollectorEndBulkOperation";

        protected readonly string spDeleteSessionItem = @"dbo.CollectorDeleteSession_item";

        //Custom Sessions
        protected readonly string spCollectorInitBulk = @"dbo.CollectorInitBulk";
        protected readonly string spCollectorEndBulk = @"dbo.CollectorEndBulk";
        protected readonly string spDeleteSessionByProductCode = @"dbo.CollectorDeleteSession_by_product_code";
        protected readonly string spAddSessionReturnIdByProductCode = @"dbo.CollectorAdd_session_by_product_code";
        protected readonly string spGetAvailableSessionsByProductCode = @"dbo.CollectorGetAvailableSessions_by_product_code";
        protected readonly string spUpdateSessionsNames = @"dbo.CollectorUpdateSessions";
        protected readonly string spGetZeroSessionIdByProductCode = @"dbo.CollectorGetZeroSessionId_by_product_code";
        protected readonly string spGetZeroSessionDateTimeByProductCode = @"dbo.CollectorGetZeroSessionDateTime_by_product_code";
        protected readonly string spGetZeroSessionFullDateTimeByProductCode = @"dbo.CollectorGetZeroSessionFullDateTime_by_product_code";
        protected readonly string spDeleteZeroSessionByProductCode = @"dbo.CollectorDeleteZeroSession_by_product_code";
        protected readonly string spAddZeroSessionReturnIdByProductCode = @"dbo.CollectorAdd_session_zero_by_product_code";

        //Compare Sessions
        protected readonly string spInitEffectivePermissionsBulkOperation = "dbo.CollectorInit_effperm_bulk";
        protected readonly string spEndEffectivePermissionsBulkOperation = "dbo.CollectorEnd_effperm_bulk";

        //SwitchObjectsVisibility
        protected readonly string spSwitchConfObjects = "dbo.CollectorSwitchConfObjects";
        protected readonly string spDeleteHiddenConfObjects = "dbo.CollectorDeleteHidden_confobjects";
        #endregion

        #region constructor, destructor
        /// <summary>
        /// Chains to the private constructor, which sets a 1800-second command timeout, and then
        /// replaces that timeout with operationTimeout. No connection is opened here; the first
        /// operation opens it.
        /// </summary>
        public DatabaseOperator(string sProvider, string sConnectionString, int connectionTimeout, int operationTimeout)
            : this(sProvider, sConnectionString)
        {
            // Runs after the chained constructor, so this value overrides its 1800 default.
            OperationTimeout = operationTimeout;
            // Stored only; nothing in this constructor passes it to the connection.
            m_connectionTimeout = connectionTimeout;
        }

        /// <summary>
        /// Builds the connection and the command from the provider factory and binds the command to
        /// the connection.
        /// </summary>
        private DatabaseOperator(string sProvider, string sConnectionString)
        {
            // GetFactory throws when the invariant name is not registered, before any connection
            // or command exists.
            this.dbFactory = DbProviderFactories.GetFactory(sProvider);
            dbConnection = dbFactory.CreateConnection();
            dbConnection.ConnectionString = sConnectionString;
            dbCommand = dbFactory.CreateCommand();
            // CommandTimeout is measured in seconds, so 1800 is thirty minutes. It applies only
            // until the public constructor assigns OperationTimeout.
            dbCommand.CommandTimeout = 1800;
            // Binding the command to the connection once is what lets every method execute without
            // passing a connection.
            dbCommand.Connection = dbConnection;
            this.connectionString = sConnectionString;
        }
        #endregion

        #region properties
        /// <summary>
        /// Maps directly to the shared command's CommandTimeout in seconds. Reading without a
        /// command gives 0, and setting without one is ignored. The value applies to every later
        /// statement, including the session-context and deadlock statements.
        /// </summary>
        public int OperationTimeout
        {
            get
            {
                if (this.dbCommand == null)
                    return 0;

                return this.dbCommand.CommandTimeout;
            }
            set
            {
                if (this.dbCommand != null)
                    this.dbCommand.CommandTimeout = value;
            }
        }

        /// <summary>
        /// Stores a priority and queues it; it is sent to the server at the start of the next
        /// operation, not when set.
        /// </summary>
        public int DeadlockPriority
        {
            get
            {
                return m_deadlockPriority;
            }
            set
            {
                // Any value outside -10..10 throws ArgumentOutOfRangeException carrying the
                // rejected value, and the stored priority stays unchanged.
                if (value < -10 || value > 10)
                    throw new ArgumentOutOfRangeException("DeadlockPriority", value, null);

                // Only a real change marks the priority pending, so setting the same value again
                // adds no round trip. For example, 0 to 5 marks pending, but 5 to 5 does nothing.
                if (m_deadlockPriority != value)
                {
                    m_deadlockPriority = value;
                    m_deadlockVarPending = true;
                }
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Called first by every operation. It brings the connection to Open and then, on every
        /// call even when already open, sends the session context and the pending priority. Both
        /// steps use the shared command, replacing its text and clearing its parameters. Callers
        /// therefore set their own command text and parameters only after this method returns.
        /// </summary>
        public void OpenConnection()
        {
            // A Broken connection cannot be opened again directly. Closing it first returns it to
            // Closed, so the Open below can run.
            if (dbConnection.State == ConnectionState.Broken)
                dbConnection.Close();

            // An already open connection is left as is. Only a Closed one, including one just
            // closed from Broken, is opened.
            if (dbConnection.State != ConnectionState.Open)
            {
                dbConnection.Open();

                // A newly opened connection is treated as not yet carrying the priority, so the
                // priority is sent again even if it was applied before a close.
                m_deadlockVarPending = true;
            }
                
            // m_timeoutContext is appended verbatim to the sp_set_session_context call. This runs
            // on every OpenConnection, not only after an open.
            ExecuteSessionContext(this.m_timeoutContext);
            // Runs after the session context, so both settings are in place before the caller's
            // own statement executes.
            ApplyDeadlockPriority();
        }

        /// <summary>
        /// Executes the session context statement with the specified arguments.
        /// </summary>
        /// <param name="sql"></param>
        private void ExecuteSessionContext(string sql)
        {
            // Removes parameters left by the previous operation, because this statement carries
            // its arguments inline. This clearing also lets callers such as BuildNestedSets add
            // parameters without clearing first.
            dbCommand.Parameters.Clear();

            // Prepare the command with the necessary command text. 
            dbCommand.CommandText = "exec sp_set_session_context " + sql;
            // Text type is needed because the statement is an exec with inline arguments, not a
            // bare procedure name.
            dbCommand.CommandType = CommandType.Text;

            // Execute.
            dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Applies deadlock priority variable to DB connection.
        /// </summary>
        private void ApplyDeadlockPriority()
        {
            // Returns early when nothing has changed since the priority was last sent on this
            // connection.
            if (!m_deadlockVarPending)
                return;

            dbCommand.Parameters.Clear();

            // The setter's range check guarantees an integer literal here; for example, -5
            // produces "SET DEADLOCK_PRIORITY -5;".
            dbCommand.CommandText = string.Format("SET DEADLOCK_PRIORITY {0};", m_deadlockPriority);

            dbCommand.CommandType = System.Data.CommandType.Text;

            dbCommand.ExecuteNonQuery();

            // Cleared only after ExecuteNonQuery succeeds. If the statement throws, the flag stays
            // true and the next OpenConnection tries again.
            m_deadlockVarPending = false;
        }

        /// <summary>
        /// Closes the connection from Open or Broken and leaves an already Closed connection alone.
        /// The command is untouched, so a later operation can reopen through OpenConnection.
        /// </summary>
        public void CloseConnection()
        {
            if (this.dbConnection.State != ConnectionState.Closed)
            {
                dbConnection.Close();
            }
        }

        public virtual int AddSessionReturnId(IConfRepSession Session, string sManagedObject, int productCode, Guid managedObjectId)
        {
            OpenConnection();

            // A zero session uses its own procedure; both procedures receive the same five
            // parameters.
            if (Session.ZeroSession)
                dbCommand.CommandText = this.spAddZeroSessionReturnIdByProductCode;
            else
                dbCommand.CommandText = this.spAddSessionReturnIdByProductCode;

            dbCommand.CommandType = System.Data.CommandType.StoredProcedure;

            // OpenConnection has already emptied the collection. This clears again only if
            // something was added in between.
            if (dbCommand.Parameters != null && dbCommand.Parameters.Count > 0)
            {
                dbCommand.Parameters.Clear();
            }

            System.Data.Common.DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@name";
            dbParameter.DbType = System.Data.DbType.String;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = sManagedObject;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@date_time";
            dbParameter.DbType = System.Data.DbType.DateTime2;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            // The date is sent as UTC: a Local value is shifted, an Unspecified value is treated
            // as local by ToUniversalTime, and a Utc value is kept. DateTime2 preserves the full
            // tick precision.
            dbParameter.Value = Session.SessionDate.ToUniversalTime();
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@product_code";
            dbParameter.DbType = System.Data.DbType.Int32;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = productCode.ToString();
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@container_object_id";
            dbParameter.DbType = System.Data.DbType.Guid;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = managedObjectId;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@CTXID";
            dbParameter.DbType = System.Data.DbType.Int32;
            // Output parameter with no value of its own; the procedure fills it and it is read
            // back after execution.
            dbParameter.Direction = System.Data.ParameterDirection.Output;
            dbCommand.Parameters.Add(dbParameter);

            dbCommand.ExecuteNonQuery();

            int sessionId = 0;
            object sessionResult = dbCommand.Parameters["@CTXID"].Value;
            // DBNull maps to 0. Any other value is unboxed with (int), so the provider must return
            // a boxed Int32.
            if (sessionResult != DBNull.Value)
            {
                sessionId = (int)sessionResult;
            }

            return sessionId;
        }

        /// <summary>
        /// Works in two steps: a scalar lookup through CollectorGetSessionTable finds the session
        /// id, and a second statement deletes by that id. When no session matches, the method
        /// returns without deleting anything.
        /// </summary>
        public virtual void DeleteSession(IConfRepSession Session, bool bIfZeroSession, string sManagedObject, int productCode, Guid containerId)
        {
            OpenConnection();
            dbCommand.Parameters.Clear();
            // Template arguments in order are the escaped name, the container GUID, a zero flag,
            // the UTC date text and the product code. The flag is 0 when bIfZeroSession is true
            // and 1 otherwise. The second ToUniversalTime inside FormatUtcDateTime leaves a Utc
            // value unchanged, so the text ends in "Z".
            dbCommand.CommandText = string.Format(SQLStatements.CollectorGetSessionTable,
                                                  EscapeSqlLiteral(sManagedObject), containerId, bIfZeroSession ? 0 : 1, FormatUtcDateTime(Session.SessionDate.ToUniversalTime()), productCode);
            dbCommand.CommandType = System.Data.CommandType.Text;

            object sessionResult = dbCommand.ExecuteScalar();
            // Null means no row and DBNull means a null cell; both mean there is nothing to
            // delete.
            if (sessionResult == null || sessionResult == DBNull.Value)
            {
                return;
            }

            dbCommand.Parameters.Clear();
            // The found value enters the delete template through its ToString; for example,
            // session id 17 becomes the text 17.
            dbCommand.CommandText = string.Format(SQLStatements.CollectorDeleteSessionTable, sessionResult);
            dbCommand.CommandType = System.Data.CommandType.Text;
            dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Uses the same lookup-then-delete flow as DeleteSession, but the lookup uses
        /// EffPerm_DeleteZeroSession2 with only name, container and product code, and no date.
        /// </summary>
        public virtual void DeleteZeroSession(string sManagedObject, int productCode, System.Guid containerId)
        {
            OpenConnection();

            dbCommand.Parameters.Clear();
            dbCommand.CommandText = string.Format(SQLStatements.EffPerm_DeleteZeroSession2, EscapeSqlLiteral(sManagedObject), containerId, productCode);
            dbCommand.CommandType = System.Data.CommandType.Text;

            object sessionResult = dbCommand.ExecuteScalar();
            if (sessionResult == null || sessionResult == DBNull.Value)
            {
                return;
            }

            dbCommand.Parameters.Clear();
            dbCommand.CommandText = string.Format(SQLStatements.CollectorDeleteSessionTable, sessionResult);
            dbCommand.CommandType = System.Data.CommandType.Text;
            dbCommand.ExecuteNonQuery();
        }

        public virtual DateTime GetZeroSessionFullDateTime(string managedObject, int productCode, Guid containerId)
        {
            OpenConnection();

            dbCommand.CommandText = spGetZeroSessionFullDateTimeByProductCode;
            dbCommand.CommandType = System.Data.CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();
            System.Data.Common.DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@name";
            dbParameter.DbType = System.Data.DbType.String;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = managedObject;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@container_object_id";
            dbParameter.DbType = System.Data.DbType.Guid;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = containerId;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@product_code";
            dbParameter.DbType = System.Data.DbType.Int32;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = productCode;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@datetime";
            dbParameter.DbType = System.Data.DbType.DateTime;
            dbParameter.Direction = System.Data.ParameterDirection.Output;
            dbCommand.Parameters.Add(dbParameter);

            dbCommand.ExecuteNonQuery();

            var dateTime = DateTime.MinValue;
            object result = dbCommand.Parameters["@datetime"].Value;
            if (result != DBNull.Value)
            {
                // The ticks are copied into a Utc-kind value without conversion, so the stored
                // time is taken as already being UTC. A value read as 10:00 Unspecified becomes
                // 10:00 Utc, not shifted by the local offset.
                dateTime = new DateTime(((DateTime)result).Ticks, DateTimeKind.Utc);
            }

            // Clears the parameters after reading, so the output parameter does not linger on the
            // shared command.
            dbCommand.Parameters.Clear();

            return dateTime;
        }

        /// <summary>
        /// Returns one ConfRepSession per row, with only SessionDate set and labelled Utc. A query
        /// with no rows gives an empty list, not null.
        /// </summary>
        public virtual List<IConfRepSession> GetAvailableSessions(string sManagedObject, int productCode, Guid containerId)
        {
            OpenConnection();

            dbCommand.CommandText = spGetAvailableSessionsByProductCode;
            dbCommand.CommandType = System.Data.CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();
            System.Data.Common.DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@name";
            dbParameter.DbType = System.Data.DbType.String;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = sManagedObject;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@container_object_id";
            dbParameter.DbType = System.Data.DbType.Guid;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = containerId;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@product_code";
            dbParameter.DbType = System.Data.DbType.Int32;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = productCode.ToString();
            dbCommand.Parameters.Add(dbParameter);

            var sessions = new List<IConfRepSession>();
            // The using block disposes the reader before the method returns, which frees the
            // shared connection for the next command.
            using (DbDataReader reader = dbCommand.ExecuteReader())
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Column 0 must hold a non-null DateTime for the cast to succeed. Ticks
                        // are relabelled as Utc in the same way as GetZeroSessionFullDateTime.
                        var dt = new DateTime(((DateTime)reader[0]).Ticks, DateTimeKind.Utc);
                        var session = new ConfRepSession { SessionDate = dt };
                        sessions.Add(session);
                    }
                }
            }

            return sessions;
        }

        /// <summary>
        /// Passes only name and container, without a product code, and reads no result.
        /// </summary>
        public virtual void UpdateSessionsNames(string sManagedObject, Guid containerId)
        {
            OpenConnection();

            dbCommand.CommandText = spUpdateSessionsNames;
            dbCommand.CommandType = System.Data.CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();
            System.Data.Common.DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@name";
            dbParameter.DbType = System.Data.DbType.String;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = sManagedObject;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@container_object_id";
            dbParameter.DbType = System.Data.DbType.Guid;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = containerId;
            dbCommand.Parameters.Add(dbParameter);

            dbCommand.ExecuteNonQuery();
        }

        public virtual DateTime GetZeroSessionDateTime(string sManagedObject, int productCode, System.Guid containerId)
        {
            OpenConnection();

            dbCommand.CommandText = spGetZeroSessionDateTimeByProductCode;
            dbCommand.CommandType = System.Data.CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();
            System.Data.Common.DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@name";
            dbParameter.DbType = System.Data.DbType.String;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = sManagedObject;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@container_object_id";
            dbParameter.DbType = System.Data.DbType.Guid;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = containerId;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@product_code";
            dbParameter.DbType = System.Data.DbType.Int32;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = productCode;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@DATE_TIME";
            dbParameter.DbType = System.Data.DbType.DateTime;
            dbParameter.Direction = System.Data.ParameterDirection.Output;
            dbCommand.Parameters.Add(dbParameter);

            dbCommand.ExecuteNonQuery();

            var dateTime = DateTime.MinValue;
            object result = dbCommand.Parameters["@DATE_TIME"].Value;
            if (result != DBNull.Value)
            {
                dateTime = new DateTime(((DateTime)result).Ticks, DateTimeKind.Utc);
            }

            dbCommand.Parameters.Clear();

            return dateTime;
        }

        public virtual int AddObjectPropertyReturnId(string original, string friendly)
        {
            OpenConnection();

            dbCommand.CommandText = spAddObjectPropertyReturnId;
            dbCommand.CommandType = System.Data.CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();
            System.Data.Common.DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@original";
            dbParameter.DbType = System.Data.DbType.String;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = original;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@friendly";
            dbParameter.DbType = System.Data.DbType.String;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = friendly;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@CTXID";
            dbParameter.DbType = System.Data.DbType.Int32;
            dbParameter.Direction = System.Data.ParameterDirection.Output;
            dbCommand.Parameters.Add(dbParameter);

            dbCommand.ExecuteNonQuery();

            int itemId = 0;
            // DBNull.Value.ToString() gives an empty string, so a null output yields 0 through the
            // IsNullOrEmpty check. Otherwise the text is parsed back; for example, 42 becomes "42"
            // and then 42.
            string itemResult = dbCommand.Parameters["@CTXID"].Value.ToString();
            if (!string.IsNullOrEmpty(itemResult))
            {
                itemId = Convert.ToInt32(itemResult);
            }

            return itemId;
        }

        public virtual int AddObjectTypeReturnId(string type)
        {
            OpenConnection();

            dbCommand.CommandText = spAddObjectTypeReturnId;
            dbCommand.CommandType = System.Data.CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();

            System.Data.Common.DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@type";
            dbParameter.DbType = System.Data.DbType.String;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = type;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@CTXID";
            dbParameter.DbType = System.Data.DbType.Int32;
            dbParameter.Direction = System.Data.ParameterDirection.Output;
            dbCommand.Parameters.Add(dbParameter);

            dbCommand.ExecuteNonQuery();

            int itemId = 0;
            string itemResult = dbCommand.Parameters["@CTXID"].Value.ToString();
            if (!string.IsNullOrEmpty(itemResult))
            {
                itemId = Convert.ToInt32(itemResult);
            }

            return itemId;
        }

        /// <summary>
        /// Takes a session number and returns the maximum object id reported by the procedure. A
        /// null output gives 0, so a session with no objects looks the same as a maximum of 0.
        /// </summary>
        public virtual int GetObjectsMaxIds(int sessionId)
        {
            OpenConnection();

            dbCommand.CommandText = spGetObjectsMaxIds;
            dbCommand.CommandType = System.Data.CommandType.StoredProcedure;
            
            dbCommand.Parameters.Clear();

            System.Data.Common.DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@SESSION_NO";
            dbParameter.DbType = System.Data.DbType.Int32;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = sessionId;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@CTXID";
            dbParameter.DbType = System.Data.DbType.Int32;
            dbParameter.Direction = System.Data.ParameterDirection.Output;
            dbCommand.Parameters.Add(dbParameter);

            dbCommand.ExecuteNonQuery();

            int id = 0;
            string maxId = dbCommand.Parameters["@CTXID"].Value.ToString();
            if (!string.IsNullOrEmpty(maxId))
            {
                id = Convert.ToInt32(maxId);
            }
            else
            {
                id = 0;
            }

            return id;
        }

        /// <summary>
        /// Same shape as GetObjectsMaxIds but asks a different procedure about property values.
        /// </summary>
        public virtual int GetPropertyValuesMaxIds(int sessionId)
        {
            OpenConnection();

            dbCommand.CommandText = spGetPropertyValuesMaxIds;
            dbCommand.CommandType = System.Data.CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();
            System.Data.Common.DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@SESSION_NO";
            dbParameter.DbType = System.Data.DbType.Int32;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = sessionId;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@CTXID";
            dbParameter.DbType = System.Data.DbType.Int32;
            dbParameter.Direction = System.Data.ParameterDirection.Output;
            dbCommand.Parameters.Add(dbParameter);

            dbCommand.ExecuteNonQuery();

            int id = 0;
            string maxId = dbCommand.Parameters["@CTXID"].Value.ToString();
            if (!string.IsNullOrEmpty(maxId))
            {
                id = Convert.ToInt32(maxId);
            }
            else
            {
                id = 0;
            }

            return id;
        }

        /// <summary>
        /// Adds the object computer return ID. WARNING: concurrent computer table cleanup can kill object reference if you're subsequently relying on it (use overload with sessionId for just that reason)
        /// </summary>
        /// <param name="computerName">Name of the computer.</param>
        /// <returns></returns>
        [System.Obsolete("w/o anchor you may be a victim of concurrent computer table cleanup")]
        public int AddObjectComputerReturnId(string computerName)
        {
            // This variant passes only the computer name, with no session, as its Obsolete
            // attribute notes. The @CTXID output is read with the same empty-to-0 rule as the
            // other id methods.
            OpenConnection();

            dbCommand.CommandText = spAddObjectComputerReturnId;
            dbCommand.CommandType = System.Data.CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();
            System.Data.Common.DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@object_computer";
            dbParameter.DbType = System.Data.DbType.String;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = computerName;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@CTXID";
            dbParameter.DbType = System.Data.DbType.Int32;
            dbParameter.Direction = System.Data.ParameterDirection.Output;
            dbCommand.Parameters.Add(dbParameter);

            dbCommand.ExecuteNonQuery();

            int computerId = 0;
            string sPcId = dbCommand.Parameters["@CTXID"].Value.ToString();
            if (!string.IsNullOrEmpty(sPcId))
            {
                computerId = Convert.ToInt32(sPcId);
            }

            return computerId;
        }

        /// <summary>
        /// Adds the object computer return ID and adds to reference queue table.
        /// </summary>
        /// <param name="computerNameTable">The computer name table.</param>
        /// <returns></returns>
        [System.Obsolete("w/o anchor you may be a victim of concurrent computer table cleanup")]
        public IEnumerable<KeyValuePair<string, int>> AddObjectComputerReturnId2(string computerNameTable)
        {
            // Because this is an iterator using yield return, nothing here runs, including
            // OpenConnection and the query, until enumeration starts. The reader then holds the
            // shared connection until enumeration ends or the enumerator is disposed, so
            // enumeration must finish before another call on this instance.
            OpenConnection();

            // Only the table name fills the template. If the query returns no rows, the sequence
            // is empty.
            dbCommand.CommandText = string.Format(Ellavan.Common.SitLib.Upload.SQLStatements.CollectorAddObjectComputerReturnId, computerNameTable);
            dbCommand.CommandType = System.Data.CommandType.Text;

            dbCommand.Parameters.Clear();

            using (DbDataReader reader = dbCommand.ExecuteReader())
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        var key = (string)reader[0];
                        var value = (int)reader[1];
                        yield return new KeyValuePair<string, int>(key, value);
                    }
                }
            }
        }

        /// <summary>
        /// Expects two result sets: a single-row count returned through count, then name/id pairs.
        /// A missing count row or a missing second set throws InvalidOperationException. The pairs
        /// are read fully into a list before returning, unlike the lazy AddObjectComputerReturnId2
        /// overloads.
        /// </summary>
        private ICollection<KeyValuePair<string, int>> GetComputerIdsBatch(string computerNameTable, int sessionId, int bulkId, int batchSize, int batchOffset, string computerIdTable, bool lastBatch, out int count)
        {
            OpenConnection();

            // Arguments fill placeholders {0} to {6} in this order, with lastBatch sent as 1 or 0.
            // For example, batch size 500 at offset 1000 in the last batch becomes ..., 500, 1000,
            // idTable, 1.
            dbCommand.CommandText = string.Format(SQLStatements.AddObjectComputerReturnId2,
                new object[] { computerNameTable, sessionId, bulkId, batchSize, batchOffset, computerIdTable, lastBatch ? 1 : 0 });
            dbCommand.CommandType = System.Data.CommandType.Text;

            dbCommand.Parameters.Clear();

            var result = new List<KeyValuePair<string, int>>();
            using (DbDataReader reader = dbCommand.ExecuteReader())
            {
                // With no rows at all, the count cannot be set, so this is treated as an error.
                if (!reader.HasRows)
                    throw new InvalidOperationException();

                if (reader.Read())
                {
                    count = (int)reader[0];
                }
                else
                {
                    throw new InvalidOperationException();
                }

                // NextResult returning false means the pairs set is absent.
                if (!reader.NextResult())
                    throw new InvalidOperationException();

                // The second set may be empty; the method then returns an empty list with count
                // still set.
                while (reader.Read())
                {
                    result.Add(new KeyValuePair<string, int>((string)reader[0], (int)reader[1]));
                }
            }

            return result;
        }

        /// <summary>
        /// Adds the object computer return ID creating anchor for the session and adds rows to reference queue table.
        /// </summary>
        /// <param name="computerNameTable">The computer name table.</param>
        /// <param name="sessionId">The session id.</param>
        /// <returns></returns>
        public virtual IEnumerable<KeyValuePair<string, int>> AddObjectComputerReturnId2(string computerNameTable, int sessionId)
        {
            // Like the one-argument overload, this is lazy and holds the reader during
            // enumeration. It also sends sessionId to the template, as the summary describes.
            OpenConnection();

            dbCommand.CommandText = string.Format(Ellavan.Common.SitLib.Upload.SQLStatements.CollectorAddObjectComputerReturnId, computerNameTable, sessionId);
            dbCommand.CommandType = System.Data.CommandType.Text;

            dbCommand.Parameters.Clear();

            using (DbDataReader reader = dbCommand.ExecuteReader())
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        var key = (string)reader[0];
                        var value = (int)reader[1];
                        yield return new KeyValuePair<string, int>(key, value);
                    }
                }
                else
                {
                    // Unlike the one-argument overload, an empty result is an error here. Because
                    // execution is deferred, the exception surfaces on the first MoveNext, not at
                    // the call.
                    throw new System.InvalidOperationException();
                }
            }
        }

        /// <summary>
        /// Takes the same seven template arguments as GetComputerIdsBatch but uses
        /// AddObjectComputerReturnId3, which returns only a scalar.
        /// </summary>
        private int AddComputerIdsBatch(string computerNameTable, int sessionId, int bulkId, int batchSize, int batchOffset, string computerIdTable, bool lastBatch)
        {
            OpenConnection();

            dbCommand.CommandText = string.Format(SQLStatements.AddObjectComputerReturnId3,
                new object[] { computerNameTable, sessionId, bulkId, batchSize, batchOffset, computerIdTable, lastBatch ? 1 : 0 });
            dbCommand.CommandType = System.Data.CommandType.Text;

            dbCommand.Parameters.Clear();

            // ExecuteScalar returns the first column of the first row. With no row it returns
            // null, and unboxing null to int throws NullReferenceException; a DBNull cell throws
            // InvalidCastException.
            return (int)dbCommand.ExecuteScalar();
        }

        /// <summary>
        /// Adds the object computer return ID and sets anchor.
        /// </summary>
        /// <param name="computerName">Name of the computer.</param>
        /// <param name="sessionId">The session id.</param>
        /// <returns></returns>
        public virtual int AddObjectComputerReturnId(string computerName, int sessionId)
        {
            // The name is escaped because the template places it inside a quoted literal. The
            // scalar result is unboxed with the same no-row and DBNull behaviour as
            // AddComputerIdsBatch.
            OpenConnection();

            dbCommand.CommandText = string.Format(SQLStatements.CollectorAddObjectComputerReturnIdWithAnchor, EscapeSqlLiteral(computerName), sessionId);
            dbCommand.CommandType = CommandType.Text;

            dbCommand.Parameters.Clear();

            return (int)dbCommand.ExecuteScalar();
        }

        /// <summary>
        /// Returns column 0 of the first row, or 0 when the statement returns no row.
        /// </summary>
        public virtual int GetPrivilegesMaxId(int sessionId, int itemId, string privilegesTable)
        {
            OpenConnection();

            dbCommand.CommandText = string.Format(Ellavan.Common.SitLib.Upload.SQLStatements.CollectorGetPrivilegesMaxId, sessionId, itemId, privilegesTable);
            dbCommand.CommandType = System.Data.CommandType.Text;

            dbCommand.Parameters.Clear();

            using (System.Data.Common.DbDataReader reader = this.dbCommand.ExecuteReader())
            {
                // Only the first row is read; returning from inside the using block still disposes
                // the reader.
                if (reader.Read())
                {
                    var returnValue = (int)reader[0];

                    return returnValue;
                }
            }

            return 0;
        }

        /// <summary>
        /// Fills the CollectorGatherAddedPrivileges template with the temp table, session, item and
        /// target table names and runs it without reading a result.
        /// </summary>
        public virtual void AddPrivileges(string privilegesTempTable, int sessionId, int itemId, string privilegesTable)
        {
            OpenConnection();

            dbCommand.CommandText =
                string.Format(Ellavan.Common.SitLib.Upload.SQLStatements.CollectorGatherAddedPrivileges, privilegesTempTable, sessionId, itemId, privilegesTable);
            dbCommand.CommandType = System.Data.CommandType.Text;

            dbCommand.Parameters.Clear();

            dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs the parameterless init procedure. Nothing here enforces a matching call to
        /// EndBulkOperation2.
        /// </summary>
        public virtual void InitBulkOperation2()
        {
            OpenConnection();

            dbCommand.CommandText = spCollectorInitBulk;
            dbCommand.CommandType = System.Data.CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();

            dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs the parameterless end procedure; it keeps no state in this class.
        /// </summary>
        public virtual void EndBulkOperation2()
        {
            OpenConnection();

            dbCommand.CommandText = spCollectorEndBulk;
            dbCommand.CommandType = System.Data.CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();

            dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Looks up the zero session id by name, container and product code. It returns 0 when the
        /// output is null.
        /// </summary>
        public virtual int GetZeroSessionId(string managedObject, int productCode, System.Guid containerId)
        {
            OpenConnection();

            dbCommand.CommandText = spGetZeroSessionIdByProductCode;
            dbCommand.CommandType = System.Data.CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();
            System.Data.Common.DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@name";
            dbParameter.DbType = System.Data.DbType.String;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = managedObject;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@container_object_id";
            dbParameter.DbType = System.Data.DbType.Guid;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = containerId;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@product_code";
            dbParameter.DbType = System.Data.DbType.Int32;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = productCode;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@CTXID";
            dbParameter.DbType = System.Data.DbType.Int32;
            dbParameter.Direction = System.Data.ParameterDirection.Output;
            dbCommand.Parameters.Add(dbParameter);

            dbCommand.ExecuteNonQuery();

            int sessionId = 0;
            string sResult = dbCommand.Parameters["@CTXID"].Value.ToString();
            if (!string.IsNullOrEmpty(sResult))
            {
                sessionId = Convert.ToInt32(sResult);
            }
            return sessionId;
        }

        /// <summary>
        /// Adds the item with the specified name and associates it with the session specified
        /// </summary>
        /// <param name="name">Name of the item to add</param>
        /// <param name="session">Session which is associated with the new item</param>
        /// <returns>int value, representing new item's id</returns>
        public virtual int AddItem(string name, int session)
        {
            // Starts at -1 rather than 0, so a null output makes AddItem return -1, unlike the
            // other id methods.
            int returnId = -1;

            OpenConnection();

            dbCommand.CommandText = spAddItem;
            dbCommand.CommandType = System.Data.CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();
            System.Data.Common.DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@Name";
            dbParameter.DbType = System.Data.DbType.String;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = name;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@Session";
            dbParameter.DbType = System.Data.DbType.Int32;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = session;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@CTXID";
            dbParameter.DbType = System.Data.DbType.Int32;
            dbParameter.Direction = System.Data.ParameterDirection.Output;
            dbCommand.Parameters.Add(dbParameter);

            dbCommand.ExecuteNonQuery();

            string returnResult = dbCommand.Parameters["@CTXID"].Value.ToString();
            if (!string.IsNullOrEmpty(returnResult))
            {
                returnId = Convert.ToInt32(returnResult);
            }

            return returnId;
        }

        /// <summary>
        /// Loads the whole result into a DataTable through a data adapter that shares the command.
        /// Each row becomes an id-to-name entry.
        /// </summary>
        public virtual IDictionary<int, string> GetSessionItems(int sessionId)
        {
            OpenConnection();

            dbCommand.CommandText = GetSessionItemsSql(sessionId);
            dbCommand.CommandType = System.Data.CommandType.Text;

            DbDataAdapter dataAdapter = dbFactory.CreateDataAdapter();
            dataAdapter.SelectCommand = dbCommand;
            DataTable table = new DataTable();

            dataAdapter.Fill(table);

            Dictionary<int, string> result = new Dictionary<int, string>();
            foreach (DataRow row in table.Rows)
            {
                // Column 0 goes through ToString and int.Parse, so a DBNull id becomes "" and
                // throws FormatException. A repeated id throws ArgumentException from
                // Dictionary.Add.
                result.Add(int.Parse(row.ItemArray[0].ToString()), row.ItemArray[1].ToString());
            }

            return result;
        }

        /// <summary>
        /// Joins the ToString of each element with SQLStatements.uniqueDelimiter. For example, {3,
        /// 7} with delimiter D gives "3D7", and an empty collection gives an empty string.
        /// </summary>
        static string ExpandAsList<T>(ICollection<T> array)
        {
            var joiner = SQLStatements.uniqueDelimiter;
            return string.Join(joiner, (new List<T>(array)).ConvertAll((T x) => x.ToString()).ToArray());
        }

        /// <summary>
        /// Builds two delimited id lists from afki and runs the filled template. The connection is
        /// opened inside CleanupPrivilegesEntries.
        /// </summary>
        public virtual void DeleteItemName(int sessionId, int itemNameId, AclForeignKeyInfo afki)
        {
            var template = ExpandAsList(afki.AclTypesWithConfObjectFkInInTemplateType);
            var subject = ExpandAsList(afki.AclTypesWithConfObjectFkInInSubject);
            // Placeholders receive the session, the item name id and then the template and subject
            // lists, in that order.
            var sql = string.Format(Ellavan.Common.SitLib.Upload.SQLStatements.CollectorDeleteItemName, sessionId, itemNameId, template, subject);
            CleanupPrivilegesEntries(sql);
        }

        /// <summary>
        /// Tries the get id of the item by specified name and session.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="session">The session.</param>
        /// <param name="itemId">The item id.</param>
        /// <returns></returns>
        public virtual bool TryGetItem(string name, int session, out int itemId)
        {
            // itemId is set to 0 before anything else, so it has a defined value on every false
            // return.
            itemId = 0;
            OpenConnection();

            dbCommand.CommandText = spGetItem;
            dbCommand.CommandType = System.Data.CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();
            System.Data.Common.DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@Name";
            dbParameter.DbType = System.Data.DbType.String;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = name;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@Session";
            dbParameter.DbType = System.Data.DbType.Int32;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = session;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@CTXID";
            dbParameter.DbType = System.Data.DbType.Int32;
            dbParameter.Direction = System.Data.ParameterDirection.Output;
            dbCommand.Parameters.Add(dbParameter);

            dbCommand.ExecuteNonQuery();

            string result = dbCommand.Parameters["@CTXID"].Value.ToString();
            if (!string.IsNullOrEmpty(result))
            {
                int resultId = Convert.ToInt32(result);
                // -1 is the procedure's not-found value. It and an empty output both return false
                // with itemId left at 0.
                if (resultId != -1)
                {
                    itemId = resultId;
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region private functions
        /// <summary>
        /// Executes the specified SQL text.
        /// </summary>
        /// <param name="sql">The SQL.</param>
        private void CleanupPrivilegesEntries(string sql)
        {
            // Opens the connection and runs any SQL text exactly as given, reading no result.
            // DeleteItemName, DropTempTable, the table creators, UpdateSessionDateTime and
            // OptimizeDatabase all go through it.
            OpenConnection();

            dbCommand.Parameters.Clear();
            this.dbCommand.CommandText = sql;
            this.dbCommand.CommandType = System.Data.CommandType.Text;
            this.dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Drops the temporary table.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        public virtual void DropTempTable(string tableName)
        {
            // OBJECT_ID with type 'U' matches only a user table in tempdb, so an absent table
            // makes this a no-op. The name fills both placeholders inside brackets; for example,
            // Names1 gives [tempdb].[dbo].[Names1].
            CleanupPrivilegesEntries(string.Format("IF OBJECT_ID('[tempdb].[dbo].[{0}]', 'U') IS NOT NULL DROP TABLE [tempdb].[dbo].[{0}];", tableName));
        }

        /// <summary>
        /// Creates the computer names table.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        public virtual void CreateTableComputerNames(string tableName)
        {
            // Creates the computer-names table from the CollectorCreateTableComputerNamesSql
            // template filled with tableName.
            CleanupPrivilegesEntries(GetCreateTableComputerNamesSql(tableName));
        }

        /// <summary>
        /// Creates the table.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        public virtual void CreateTableComputerIds(string tableName)
        {
            // Same as CreateTableComputerNames but uses the CollectorCreateTableComputerIds
            // template.
            CleanupPrivilegesEntries(GetCreateTableComputerIdsSql(tableName));
        }
        /// <summary>
        /// Creates the psecial table for privileges values
        /// </summary>
        /// <param name="tableName">Name of the @table.</param>
        public virtual void CreateTablePrivileges(string tableName)
        {
            // Same pattern with the CollectorCreateTablePrivileges template.
            CleanupPrivilegesEntries(GetCreateTablePrivilegesSql(tableName));
        }

        /// <summary>
        /// Performs switching for HIDDEN flags, entries in the SELF and PRIVILEGE tables (SwitchObjectsVisibility).
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="computerName">Name of the computer.</param>
        public virtual void SwitchHiddenConfObjects(int sessionId, int itemId, string computerName)
        {
            // Passes session, item and computer name to the switch procedure as typed parameters.
            OpenConnection();

            dbCommand.CommandText = spSwitchConfObjects;
            dbCommand.CommandType = System.Data.CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();
            System.Data.Common.DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@sessionId";
            dbParameter.DbType = System.Data.DbType.Int32;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = sessionId;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@itemId";
            dbParameter.DbType = System.Data.DbType.Int32;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = itemId;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@computerName";
            dbParameter.DbType = System.Data.DbType.String;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = computerName;
            dbCommand.Parameters.Add(dbParameter);

            dbCommand.ExecuteNonQuery();

            // Clears the parameters after execution, so they do not stay attached to the shared
            // command.
            dbCommand.Parameters.Clear();
        }

        /// <summary>
        /// Switches hidden conf objects, moves self and privilege entries accordingly.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="computerIdTable">A table with ids for provided computer names.</param>
        public virtual void SwitchHiddenConfObjects2(int sessionId, int itemId, string computerIdTable)
        {
            // Text variant of SwitchHiddenConfObjects that takes a table of computer ids instead
            // of one name. The table name is inserted into the template directly.
            OpenConnection();

            dbCommand.CommandText = string.Format(Ellavan.Common.SitLib.Upload.SQLStatements.CollectorSwitchHiddenConfObjects, sessionId, itemId, computerIdTable);
            dbCommand.CommandType = System.Data.CommandType.Text;
            dbCommand.Parameters.Clear();
            dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes the hidden conf objects of the session.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        public virtual void DeleteHiddenConfObjects(int sessionId)
        {
            // Passes only the session to the delete procedure and reads no result.
            OpenConnection();
            dbCommand.CommandText = spDeleteHiddenConfObjects;
            dbCommand.CommandType = System.Data.CommandType.StoredProcedure;
            dbCommand.Parameters.Clear();
            System.Data.Common.DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@sessionId";
            dbParameter.DbType = System.Data.DbType.Int32;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = sessionId;
            dbCommand.Parameters.Add(dbParameter);
            dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes the hidden conf objects, its privileges and self entries
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="exclude">if set to <c>true</c> [exclude].</param>
        /// <param name="computerNameTable">The computer name table.</param>
        public virtual void DeleteHiddenConfObjects(int sessionId, int itemId, bool exclude, string computerNameTable, AclForeignKeyInfo afki)
        {
            // Builds the same two afki lists as DeleteItemName. exclude only chooses between two
            // templates that take identical arguments.
            OpenConnection();
            string template = ExpandAsList(afki.AclTypesWithConfObjectFkInInTemplateType);
            string subject = ExpandAsList(afki.AclTypesWithConfObjectFkInInSubject);
            // Both branches fill placeholders in the order session, item, computer table, template
            // list, subject list.
            if (exclude)
            {
                dbCommand.CommandText = string.Format(Ellavan.Common.SitLib.Upload.SQLStatements.CollectorDeleteHiddenConfObjects_by_z_item_no_and_computer_exclude,
                    sessionId, itemId, computerNameTable, template, subject);
            }
            else
            {
                dbCommand.CommandText = string.Format(Ellavan.Common.SitLib.Upload.SQLStatements.CollectorDeleteHiddenConfObjects_by_z_item_no_and_computer,
                    sessionId, itemId, computerNameTable, template, subject);
            }

            dbCommand.CommandType = System.Data.CommandType.Text;

            dbCommand.Parameters.Clear();
            dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes the conf objects, its privileges and self entries
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="exclude">if set to <c>true</c> [exclude].</param>
        /// <param name="computeIdTable">The computer table by id.</param>
        public virtual void DeleteConfObjects(int sessionId, int itemId, bool exclude, string computeIdTable, AclForeignKeyInfo afki)
        {
            // Follows the same structure as the five-argument DeleteHiddenConfObjects but uses the
            // DeleteConfObjects templates with a computer id table.
            OpenConnection();
            string template = ExpandAsList(afki.AclTypesWithConfObjectFkInInTemplateType);
            string subject = ExpandAsList(afki.AclTypesWithConfObjectFkInInSubject);
            if (exclude)
            {
                dbCommand.CommandText = string.Format(Ellavan.Common.SitLib.Upload.SQLStatements.CollectorDeleteConfObjects_by_z_item_no_and_computer_exclude,
                    sessionId, itemId, computeIdTable, template, subject);
            }
            else
            {
                dbCommand.CommandText = string.Format(Ellavan.Common.SitLib.Upload.SQLStatements.CollectorDeleteConfObjects_by_z_item_no_and_computer,
                    sessionId, itemId, computeIdTable, template, subject);
            }
            dbCommand.CommandType = System.Data.CommandType.Text;

            dbCommand.Parameters.Clear();
            dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Finishes the parent IDs in conf objects that have a computer id (all files / all folders...)
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="hidden">if set to <c>true</c> [hidden].</param>
        /// <param name="computerIdTable">The computer id table.</param>
        public virtual void FinishParentIdObjectsWithComputerId(int sessionId, int itemId, bool hidden, string computerIdTable)
        {
            // hidden is sent as 1 or 0 in placeholder {2}, between the item id and the computer id
            // table.
            OpenConnection();

            dbCommand.CommandText = string.Format(Ellavan.Common.SitLib.Upload.SQLStatements.CollectorFinishParentIdObjectsWithComputerId, sessionId, itemId, hidden ? 1 : 0, computerIdTable);
            dbCommand.CommandType = System.Data.CommandType.Text;
            dbCommand.Parameters.Clear();
            dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Cleanups the ACL tables (conf_objects, self, privileges).
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        public virtual void CleanupAclTables(int sessionId)
        {
            // Fills the cleanup template with the session id only.
            OpenConnection();

            dbCommand.CommandText = string.Format(SQLStatements.CollectorCleanupAclTables, sessionId);
            dbCommand.CommandType = System.Data.CommandType.Text;
            dbCommand.Parameters.Clear();
            dbCommand.ExecuteNonQuery();
        }

        public virtual void CleanupAnchors(int sessionId, string anchorObjectGuid)
        {
            // anchorObjectGuid is inserted into the template as given, with no escaping.
            OpenConnection();

            dbCommand.CommandText = string.Format(SQLStatements.CollectorCleanupAnchors, sessionId, anchorObjectGuid);
            dbCommand.CommandType = System.Data.CommandType.Text;
            dbCommand.Parameters.Clear();
            dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Performs the switching of hidden flags, replacing computerId1 with computerId2
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="hidden">if set to <c>true</c> [hidden].</param>
        /// <param name="computerId1">The computer id1.</param>
        /// <param name="computerId2">The computer id2.</param>
        public void SwitchComputerId(int sessionId, int itemId, bool hidden, int computerId1, int computerId2)
        {
            // Template order differs from the parameter order: {0} and {1} are computerId1 and
            // computerId2, followed by session, item and the hidden flag as 1 or 0.
            OpenConnection();

            dbCommand.CommandText = string.Format(Ellavan.Common.SitLib.Upload.SQLStatements.CollectorSwitchComputerId,
                computerId1, computerId2, sessionId, itemId, hidden ? 1 : 0);
            dbCommand.CommandType = System.Data.CommandType.Text;
            dbCommand.Parameters.Clear();
            dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Cleanups the computers that are not used used by any conf object.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        public virtual void CleanUpComputers(int sessionId)
        {
            // Fills the computer cleanup template with the session id.
            OpenConnection();

            dbCommand.CommandText = string.Format(Ellavan.Common.SitLib.Upload.SQLStatements.CollectorCleanupComputers, sessionId);
            dbCommand.CommandType = System.Data.CommandType.Text;
            dbCommand.Parameters.Clear();
            dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the session date time.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="sessionDateTime">The session date time.</param>
        public virtual void UpdateSessionDateTime(int sessionId, DateTime sessionDateTime)
        {
            // The date is formatted without converting to UTC first, so K in DateTimeFormat
            // reflects the value's own Kind.
            CleanupPrivilegesEntries(
                GetCreateTableUpdateDateTime(sessionId.ToString(), sessionDateTime.ToString(DateTimeFormat)));
        }

        /// <summary>
        /// Gets the database version
        /// </summary>
        /// <returns></returns>
        public virtual int GetDbVersion()
        {
            // Fills a DataTable and reads the first cell. It returns -1 when there is no row or
            // when that cell is not a boxed int.
            OpenConnection();

            dbCommand.Parameters.Clear();

            dbCommand.CommandText = GetSqlForGettingDbVersion();
            dbCommand.CommandType = System.Data.CommandType.Text;

            DbDataAdapter dataAdapter = dbFactory.CreateDataAdapter();
            dataAdapter.SelectCommand = dbCommand;
            DataTable table = new DataTable();
            dataAdapter.Fill(table);

            int dbVersion = -1;
            if (table.Rows.Count > 0)
            {
                // The "is int" check rejects DBNull and any other numeric type, such as short or
                // long, leaving -1.
                if (table.Rows[0].ItemArray.Length > 0 && table.Rows[0].ItemArray[0] is int)
                {
                    dbVersion = (int)table.Rows[0].ItemArray[0];
                }
            }

            return dbVersion;
        }

        /// <summary>
        /// Builds the nested sets.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        public virtual void BuildNestedSets(int sessionId)
        {
            // Adds its parameter without clearing first; this relies on OpenConnection having just
            // cleared the collection in ExecuteSessionContext.
            OpenConnection();

            dbCommand.CommandText = @"[dbo].[CollectorNestedSets]";
            dbCommand.CommandType = System.Data.CommandType.StoredProcedure;

            System.Data.Common.DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@sessionId";
            dbParameter.DbType = System.Data.DbType.Int32;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = sessionId;
            dbCommand.Parameters.Add(dbParameter);

            dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Optimizes the database by recalculating statistics.
        /// </summary>
        public virtual void OptimizeDatabase()
        {
            // Runs the CollectorDatabaseOptimize template as plain text.
            CleanupPrivilegesEntries(GetCreateTableOptimizeDatabaseSql());
        }
        /// <summary>
        /// Cancels the statement running on the shared command and then disposes that command.
        /// </summary>
        public virtual void Cancel()
        {
            this.dbCommand.Cancel();
            this.dbCommand.Dispose();
        }
        /// <summary>
        /// Executes a stored procedure
        /// </summary>
        /// <param name="sql"></param>
        private void ExecuteSp(string sql)
        {
            // Opens the connection, then runs a parameterless stored procedure by name and reads
            // no result.
            OpenConnection();

            // Prepare the command with the necessary command text. 
            dbCommand.Parameters.Clear();
            dbCommand.CommandText = sql;
            dbCommand.CommandType = CommandType.StoredProcedure;

            // Execute.
            dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Gets the SQL query for getting database version
        /// </summary>
        /// <returns></returns>
        private string GetSqlForGettingDbVersion()
        {
            // Returns the version query template unchanged, with no arguments.
            return SQLStatements.CollectorGetSqlForGettingDbVersion;
        }

        /// <summary>
        /// Gets the SQL query for getting the items of a session.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <returns></returns>
        private string GetSessionItemsSql(int sessionId)
        {
            // Fills the session-items template with the session id.
            return string.Format(SQLStatements.CollectorGetSessionItems, sessionId);
        }

        /// <summary>
        /// Gets the create table computer names SQL.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns></returns>
        private string GetCreateTableComputerNamesSql(string tableName)
        {
            // Fills the computer-names table template with the table name.
            return string.Format(SQLStatements.CollectorCreateTableComputerNamesSql, tableName);
        }

        /// <summary>
        /// Gets the create table computer ids SQL.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns></returns>
        private string GetCreateTableComputerIdsSql(string tableName)
        {
            // Fills the computer-ids table template with the table name.
            return string.Format(SQLStatements.CollectorCreateTableComputerIds, tableName);
        }

        private string GetCreateTablePrivilegesSql(string tableName)
        {
            // Fills the privileges table template with the table name.
            return string.Format(SQLStatements.CollectorCreateTablePrivileges, tableName);
        }


        /// <summary>
        /// Gets the create table update date time.
        /// </summary>
        /// <param name="si">The si.</param>
        /// <param name="sd">The sd.</param>
        /// <returns></returns>
        private string GetCreateTableUpdateDateTime(string si, string sd)
        {
            // Arguments are swapped relative to the parameters: the date text sd fills {0} and the
            // session id si fills {1}.
            return string.Format(SQLStatements.CollectorCollectorUpdateSessionDateTime, sd, si);
        }

        private string GetCreateTableOptimizeDatabaseSql()
        {
            return SQLStatements.CollectorDatabaseOptimize;
        }

        private string FormatUtcDateTime(DateTime dateTime)
        {
            // A Local value is shifted to UTC and an Unspecified value is treated as local, so the
            // resulting text ends in "Z".
            return dateTime.ToUniversalTime().ToString(DateTimeFormat);
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal; for
            // example, it's becomes it''s. null passes through, and string.Format renders null as
            // an empty string.
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion

        #region IDisposable members
        /// <summary>
        /// Disposes the command before closing the connection. The m_disposed flag makes repeat
        /// calls do nothing. With disposing false, only the flag changes.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    dbCommand.Dispose();
                    CloseConnection();
                }

                this.m_disposed = true;
            }
        }

        /// <summary>
        /// Public entry point that disposes managed members through Dispose(true).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
#endregion
    }
}
