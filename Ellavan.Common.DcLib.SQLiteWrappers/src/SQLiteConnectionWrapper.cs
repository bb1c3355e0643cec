using System;
using System.Data.SQLite;
using Ellavan.Common.DcLib.SQLiteWrappers;

using Transaction = Ellavan.Common.DcLib.SQLiteWrappers.ITransaction;

#region implementation & private data

/// <summary>Wrap an SQLite connection</summary>
internal sealed class SQLiteConnectionWrapper : ISQLiteConnection, IDisposable
{
    #region private data

    /// <summary>prepared statements cache for fast re-use</summary>
    private StatementCache _prepared_statement_cache;

    /// <summary>Underlying IDbConnection instance</summary>
    readonly System.Data.SQLite.SQLiteConnection _connection;

    /// <summary>Current transaction chain or null</summary>
    System.Data.SQLite.SQLiteTransaction _transaction = null;

    #endregion

    /// <summary>Wrap the specified connection</summary>
    internal SQLiteConnectionWrapper(System.Data.SQLite.SQLiteConnection s)
    {
        // The wrapper takes ownership of the connection; Dispose disposes it.
        _connection = s;
        // The cache shares the same connection, so cached commands stay bound to it for the
        // wrapper's lifetime.
        _prepared_statement_cache = new StatementCache(s);
    }

    #region ISQLiteConnection Members

    /// <summary>Open the connection if not open already</summary>
    private void ConnectionOpen()
    {
        // Only a closed connection is opened; any other state is left as it is, so repeated calls
        // are cheap.
        if (_connection.State == System.Data.ConnectionState.Closed)
        {
            // keep the default timeout across the open call
            int s = _connection.DefaultTimeout;

            _connection.Open();
            // The value read before Open is written back, so a timeout set while closed holds
            // after opening.
            _connection.DefaultTimeout = s;
        }
    }

    /// <summary>Return the row id of the last inserted row</summary>
    public long LastInsertedRow
    {
        get
        {
            // Reading this property opens a closed connection as a side effect.
            ConnectionOpen();
            return _connection.LastInsertRowId;
        }
    }

    /// <summary>Return the number of changed rows by the last statement</summary>
    public int Changes
    {
        get
        {
            ConnectionOpen();
            return _connection.Changes;
        }
    }

    /// <summary>Request new command with the provided statement</summary>
    ///
    /// <param name="s">Statement for the command to execute</param>
    ///
    /// <remarks>
    ///     Statement is prepared for execution right away and cached for
    ///     re-use. Parameters of a previous use are cleared.
    /// </remarks>
    public SQLiteCommand GetSqlCommand(string s)
    {
        ConnectionOpen();
        // Passing true means every distinct statement text is kept prepared until the wrapper is
        // disposed.
        return _prepared_statement_cache.GetCommand(s, true);
    }

    /// <summary>Request new command without statement</summary>
    public SQLiteCommand GetSqlCommand()
    {
        ConnectionOpen();
        // This command is not cached; the caller owns and must dispose it.
        return new SQLiteCommand(_connection);
    }

    /// <summary>Start or add new transaction to SQLite</summary>
    ///
    /// <remarks>Nested calls return a savepoint within the running transaction</remarks>
    public Transaction BeginTransaction()
    {
        ConnectionOpen();

        // Only the outermost transaction is tracked in _transaction; savepoints are not recorded,
        // so they are not touched by this wrapper's Dispose.
        if (_transaction != null)
        {
            // a transaction is running already, use a savepoint inside it
            return new SavepointTransaction(_connection);
        }

        // The field stays set until the returned ConnectionTransaction is disposed, so every
        // BeginTransaction before that nests as a savepoint.
        _transaction = _connection.BeginTransaction();
        return new ConnectionTransaction(_transaction, this);
    }

    /// <summary>Cancel all pending operations and roll back any tx</summary>
    ///
    /// <remarks>Same as SQLiteConnection::Cancel</remarks>
    public void Cancel()
    {
        _connection.Cancel();
    }

    /// <summary>Close the connection</summary>
    ///
    /// <remarks>Same as SQLiteConnection::Close</remarks>
    public void Close()
    {
        _connection.Close();
    }

    /// <summary>Dispose the underlying connection object</summary>
    ///
    /// <remarks>Same as SQLiteConnection::Dispose</remarks>
    public void Dispose()
    {
        Dispose3(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>Do the actual job of disposing of our state</summary>
    protected void Dispose3(bool isDisposing)
    {
        if (isDisposing)
        {
            // Cached commands are disposed before the connection they were prepared on.
            if (_prepared_statement_cache != null)
                _prepared_statement_cache.Dispose();

            // A transaction still open here is disposed before the connection.
            if (_transaction != null)
                _transaction.Dispose();

            if (_connection != null)
                _connection.Dispose();
        }
    }

    #endregion

    #region inner transaction class

    /// <summary>SQLite implementation of transaction interface</summary>
    private sealed class ConnectionTransaction : TransactionBase
    {
        /// <summary>Underlying SQLiteTransaction object</summary>
        readonly System.Data.SQLite.SQLiteTransaction _transaction;

        /// <summary>Pointer to the container connection</summary>
        readonly SQLiteConnectionWrapper _conn;

        /// <summary>Wrap SQLite transaction in this class</summary>
        internal ConnectionTransaction(System.Data.SQLite.SQLiteTransaction s, SQLiteConnectionWrapper outer)
        {
            _transaction = s;
            _conn = outer;
        }

        #region Transaction Members

        /// <summary>See ITransaction.Commit()</summary>
        public override void Commit()
        {
            _transaction.Commit();
        }

        /// <summary>See ITransaction.Rollback()</summary>
        public override void Rollback()
        {
            _transaction.Rollback();
        }

        /// <summary>Actual deallocation of our non-stack data</summary>
        protected override void Dispose2(bool isDisposing)
        {
            if (isDisposing)
            {
                // dispose of the transaction object close the transaction and
                // enables new transactions to be started in the container
                if (_transaction != null)
                    _transaction.Dispose();

                // Clearing the outer field lets the next BeginTransaction start a real transaction
                // instead of a savepoint.
                _conn._transaction = null;
            }
        }

        #endregion
    }

    #endregion
}

#endregion
