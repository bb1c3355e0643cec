/*
 * Wraps a connection and splits work into inner transactions, each committed after a fixed number
 * of steps. The inner transaction is started lazily and replaced after each commit, while the
 * wrapper stays usable. Commit and Rollback both end the inner transaction and reset the pending
 * count to zero. Dispose ends it without touching the count.
 */
using System;
using System.Data;

internal sealed class DatabaseTransaction : IDbTransaction
{
    private readonly IsolationLevel _level;
    private IDbTransaction _activeTransaction;
    private readonly int _batcheSize;
    private int _counter;

    private readonly IDbConnection _persistentConnection;

    /// <summary>
    /// countOfSteps is the batch size and must be at least 1, otherwise an
    /// ArgumentOutOfRangeException is thrown.
    /// </summary>
    internal DatabaseTransaction(IDbConnection connection, IsolationLevel level = IsolationLevel.Unspecified, int countOfSteps = 1)
    {
        if (countOfSteps < 1)
            throw new ArgumentOutOfRangeException("countOfSteps");

        _level = level;
        _persistentConnection = connection;
        _batcheSize = countOfSteps;
    }

    public int GetBatchSize()
    {
        return _batcheSize;
    }

    public int GetPendingCount()
    {
        return _counter;
    }

    private void SetCounter(int counter)
    {
        _counter = counter;
    }

    public IsolationLevel IsolationLevel
    {
        // Reports Unspecified while no inner transaction is open, not the level that was
        // requested.
        get { return null == _activeTransaction ? IsolationLevel.Unspecified : _activeTransaction.IsolationLevel; }
    }

    public IDbConnection Connection
    {
        get { return _persistentConnection; }
    }

    /// <summary>
    /// With no inner transaction this only resets the counter, so calling it twice is harmless.
    /// </summary>
    public void Commit()
    {
        if (_activeTransaction != null)
            _activeTransaction.Commit();

        if (_activeTransaction != null)
            _activeTransaction.Dispose();

        _activeTransaction = null;
        SetCounter(0);
    }

    public void Rollback()
    {
        if (_activeTransaction != null)
            _activeTransaction.Rollback();

        if (_activeTransaction != null)
            _activeTransaction.Dispose();

        _activeTransaction = null;
        SetCounter(0);
    }

    public void Dispose()
    {
        if (_activeTransaction != null)
            _activeTransaction.Dispose();

        _activeTransaction = null;
    }

    internal void BeginInnerTransaction()
    {
        // Does nothing if a transaction is already open, so repeated calls share one transaction.
        if (null == _activeTransaction)
            _activeTransaction = this.Connection.BeginTransaction(this._level);
    }

    /// <summary>
    /// For writers that run their commands on the connection itself: called before each appended
    /// object, it opens the inner transaction and commits it once the batch size has been reached.
    /// </summary>
    internal void CleanupTransactionWhenExceedsMaxSize()
    {
        // Example with batch size 3: calls one to three leave the count at 1, 2 and 3. The fourth
        // call sees 3 ≥ 3, commits, opens a new transaction and sets the count to 1.
        if (GetPendingCount() >= GetBatchSize())
            this.Commit();

        this.BeginInnerTransaction();
        SetCounter(GetPendingCount() + 1);
    }

    /// <summary>
    /// The command runs before it is counted. The first batch runs inside an inner transaction only
    /// if BeginInnerTransaction was called beforehand; after each full batch this method reopens
    /// one itself.
    /// </summary>
    internal void ExecuteBatchCommand(IDbCommand command)
    {
        command.ExecuteNonQuery();
        int counter = GetPendingCount() + 1;

        SetCounter(counter);

        // Equality, not ≥, is checked here, because Commit resets the counter to zero each time
        // the size is hit.
        if (counter != GetBatchSize())
            return;

        this.Commit();
        this.BeginInnerTransaction();
    }
}
