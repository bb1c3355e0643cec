// Part of Ellavan.SQLA.Library, missing from the tree and written from its callers (152 EventsLibrary:
// SqlTraceReader, DatabaseNameResolver, TraceReaderHelper; 153 Sit: SnapshotCollector, SqlCollectContext,
// SnapshotCollectorBase): connections to an audited instance, under the impersonation token given for
// that server (else the account the process runs as), the connection pool and the command with deadlock
// retry that the SQL Server collector queries through. Deadlocks are SQL Server error 1205.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using Ellavan.SQLA.Common.Impersonation;
using Ellavan.SQLA.Common.ScopeProvider;
using CancellationToken = Ellavan.Common.Sit.Cancellation.CancellationToken;

namespace Ellavan.SQLA.Library.DatabaseManagment
{
    /// <summary>A connection to one instance; Open before using SqlConnection, dispose to close it.</summary>
    public interface ISqlConnectionWrapper : IDisposable
    {
        SqlConnection SqlConnection { get; }

        void Open();
    }

    /// <summary>Opens connections to a server, under the impersonation token given for it.</summary>
    public class ConnectionFactory
    {
        private readonly IDictionary<string, IImpersonationToken> tokens;

        public ConnectionFactory()
            : this(null)
        {
        }

        public ConnectionFactory(IDictionary<string, IImpersonationToken> tokens)
        {
            this.tokens = tokens ?? new Dictionary<string, IImpersonationToken>();
        }

        /// <summary>A new, not yet opened connection to the server's instance (its Name).</summary>
        public ISqlConnectionWrapper CreateConnection(IServer server)
        {
            return new SqlConnectionWrapper(NewConnection(server.Name, true), this, server.Name);
        }

        /// <summary>An open connection with integrated security to the server's master database.</summary>
        public SqlConnection CreateConnection(string server)
        {
            SqlConnection connection = NewConnection(server, false);
            Open(connection, server);
            return connection;
        }

        private static SqlConnection NewConnection(string server, bool pooling)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = server,
                InitialCatalog = "master",
                IntegratedSecurity = true,
                Pooling = pooling
            };
            return new SqlConnection(builder.ConnectionString);
        }

        private void Open(SqlConnection connection, string server)
        {
            IImpersonationToken token;
            if (tokens.TryGetValue(server, out token) && token != null)
            {
                using (new ImpersonationContext(token))
                    connection.Open();
            }
            else
            {
                connection.Open();
            }
        }

        private sealed class SqlConnectionWrapper : ISqlConnectionWrapper
        {
            private readonly ConnectionFactory factory;
            private readonly string server;

            public SqlConnectionWrapper(SqlConnection connection, ConnectionFactory factory, string server)
            {
                SqlConnection = connection;
                this.factory = factory;
                this.server = server;
            }

            public SqlConnection SqlConnection { get; }

            public void Open()
            {
                factory.Open(SqlConnection, server);
            }

            public void Dispose()
            {
                SqlConnection.Dispose();
            }
        }
    }

    /// <summary>Hands out open connections; each one taken is given back with Release.</summary>
    public interface ISqlConnectionPool : IDisposable
    {
        SqlConnection Acquire(CancellationToken cancellationToken);

        void Release(SqlConnection connection);
    }

    /// <summary>
    /// Up to maxSize connections to one server, shared by the collector's threads; Acquire waits
    /// while all are in use.
    /// </summary>
    public sealed class MultiThreadSqlConnectionPool : ISqlConnectionPool
    {
        private readonly string server;
        private readonly ConnectionFactory factory;
        private readonly Stack<SqlConnection> idle = new Stack<SqlConnection>();
        private readonly List<SqlConnection> all = new List<SqlConnection>();
        private readonly SemaphoreSlim slots;
        private readonly object sync = new object();

        public MultiThreadSqlConnectionPool(string server, int maxSize, ConnectionFactory factory)
        {
            if (maxSize <= 0)
                throw new ArgumentOutOfRangeException(nameof(maxSize));
            this.server = server;
            this.factory = factory ?? throw new ArgumentNullException(nameof(factory));
            slots = new SemaphoreSlim(maxSize, maxSize);
        }

        public SqlConnection Acquire(CancellationToken cancellationToken)
        {
            if (cancellationToken != null)
            {
                while (!slots.Wait(200))
                    cancellationToken.ThrowIfCancellationRequested();
            }
            else
            {
                slots.Wait();
            }
            try
            {
                lock (sync)
                {
                    while (idle.Count > 0)
                    {
                        SqlConnection connection = idle.Pop();
                        if (connection.State == ConnectionState.Open)
                            return connection;
                        all.Remove(connection);
                        connection.Dispose();
                    }
                }
                SqlConnection created = factory.CreateConnection(server);
                lock (sync)
                    all.Add(created);
                return created;
            }
            catch
            {
                slots.Release();
                throw;
            }
        }

        public void Release(SqlConnection connection)
        {
            lock (sync)
                idle.Push(connection);
            slots.Release();
        }

        public void Dispose()
        {
            lock (sync)
            {
                foreach (SqlConnection connection in all)
                    connection.Dispose();
                all.Clear();
                idle.Clear();
            }
        }
    }

    /// <summary>A failed collector query, with the text of the command that failed.</summary>
    public class SqlCommandException : Exception
    {
        public SqlCommandException(string commandText, Exception innerException)
            : base(innerException == null ? commandText : innerException.Message, innerException)
        {
            CommandText = commandText;
        }

        public string CommandText { get; }
    }

    /// <summary>
    /// A command run on a connection taken from the pool. A deadlock is retried up to
    /// deadlockRetryCount times, deadlockRetryTimeout milliseconds apart; other failures end as
    /// SqlCommandException. A reader keeps its connection until it is closed.
    /// </summary>
    public sealed class SqlCommandEx : IDbCommand
    {
        private const int DeadlockErrorNumber = 1205;

        private readonly SqlCommand command;
        private readonly ISqlConnectionPool pool;
        private readonly int deadlockRetryCount;
        private readonly int deadlockRetryTimeout;
        private readonly CancellationToken cancellationToken;

        public SqlCommandEx(string commandText, ISqlConnectionPool pool, int deadlockRetryCount, int deadlockRetryTimeout, CancellationToken cancellationToken)
        {
            command = new SqlCommand(commandText);
            this.pool = pool ?? throw new ArgumentNullException(nameof(pool));
            this.deadlockRetryCount = deadlockRetryCount;
            this.deadlockRetryTimeout = deadlockRetryTimeout;
            this.cancellationToken = cancellationToken;
        }

        public string CommandText { get => command.CommandText; set => command.CommandText = value; }
        public int CommandTimeout { get => command.CommandTimeout; set => command.CommandTimeout = value; }
        public CommandType CommandType { get => command.CommandType; set => command.CommandType = value; }
        public SqlParameterCollection Parameters => command.Parameters;
        IDataParameterCollection IDbCommand.Parameters => command.Parameters;
        public IDbConnection Connection { get => command.Connection; set => command.Connection = (SqlConnection)value; }
        public IDbTransaction Transaction { get => command.Transaction; set => command.Transaction = (SqlTransaction)value; }
        public UpdateRowSource UpdatedRowSource { get => command.UpdatedRowSource; set => command.UpdatedRowSource = value; }

        public void Cancel() => command.Cancel();
        public IDbDataParameter CreateParameter() => command.CreateParameter();
        public void Prepare() => command.Prepare();

        public int ExecuteNonQuery() => Run(c => c.ExecuteNonQuery(), true);
        public object ExecuteScalar() => Run(c => c.ExecuteScalar(), true);
        public IDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);

        public IDataReader ExecuteReader(CommandBehavior behavior)
        {
            SqlConnection connection = null;
            SqlDataReader reader = Run(c => { connection = c.Connection; return c.ExecuteReader(behavior); }, false);
            return new PooledReader(reader, () => { command.Connection = null; pool.Release(connection); });
        }

        private T Run<T>(Func<SqlCommand, T> action, bool releaseAfter)
        {
            for (int attempt = 0; ; attempt++)
            {
                cancellationToken?.ThrowIfCancellationRequested();
                SqlConnection connection = pool.Acquire(cancellationToken);
                bool keep = false;
                try
                {
                    command.Connection = connection;
                    T result = action(command);
                    keep = !releaseAfter;
                    return result;
                }
                catch (SqlException ex) when (ex.Number == DeadlockErrorNumber && attempt < deadlockRetryCount)
                {
                    Thread.Sleep(Math.Max(deadlockRetryTimeout, 0));
                }
                catch (SqlException ex)
                {
                    throw new SqlCommandException(command.CommandText, ex);
                }
                finally
                {
                    if (!keep)
                    {
                        command.Connection = null;
                        pool.Release(connection);
                    }
                }
            }
        }

        public void Dispose() => command.Dispose();

        /// <summary>The reader of a pooled connection; closing it gives the connection back.</summary>
        private sealed class PooledReader : IDataReader
        {
            private readonly SqlDataReader reader;
            private Action onClose;

            public PooledReader(SqlDataReader reader, Action onClose)
            {
                this.reader = reader;
                this.onClose = onClose;
            }

            public void Close()
            {
                reader.Close();
                Action release = onClose;
                onClose = null;
                release?.Invoke();
            }

            public void Dispose() => Close();
            public int Depth => reader.Depth;
            public bool IsClosed => reader.IsClosed;
            public int RecordsAffected => reader.RecordsAffected;
            public int FieldCount => reader.FieldCount;
            public object this[int i] => reader[i];
            public object this[string name] => reader[name];
            public DataTable GetSchemaTable() => reader.GetSchemaTable();
            public bool NextResult() => reader.NextResult();
            public bool Read() => reader.Read();
            public bool GetBoolean(int i) => reader.GetBoolean(i);
            public byte GetByte(int i) => reader.GetByte(i);
            public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) => reader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
            public char GetChar(int i) => reader.GetChar(i);
            public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) => reader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
            public IDataReader GetData(int i) => reader.GetData(i);
            public string GetDataTypeName(int i) => reader.GetDataTypeName(i);
            public DateTime GetDateTime(int i) => reader.GetDateTime(i);
            public decimal GetDecimal(int i) => reader.GetDecimal(i);
            public double GetDouble(int i) => reader.GetDouble(i);
            public Type GetFieldType(int i) => reader.GetFieldType(i);
            public float GetFloat(int i) => reader.GetFloat(i);
            public Guid GetGuid(int i) => reader.GetGuid(i);
            public short GetInt16(int i) => reader.GetInt16(i);
            public int GetInt32(int i) => reader.GetInt32(i);
            public long GetInt64(int i) => reader.GetInt64(i);
            public string GetName(int i) => reader.GetName(i);
            public int GetOrdinal(string name) => reader.GetOrdinal(name);
            public string GetString(int i) => reader.GetString(i);
            public object GetValue(int i) => reader.GetValue(i);
            public int GetValues(object[] values) => reader.GetValues(values);
            public bool IsDBNull(int i) => reader.IsDBNull(i);
        }
    }
}
