using System;
using System.Data.SQLite;
using System.Globalization;

/// <summary>Nested transaction based on an SQLite savepoint</summary>
/// <remarks>Rolls back to the savepoint at Dispose unless committed</remarks>
internal sealed class SavepointTransaction : TransactionBase
{
    /// <summary>Connection the savepoint is created on</summary>
    private readonly SQLiteConnection _connection;

    /// <summary>Name of the savepoint</summary>
    private readonly string _name;

    /// <summary>Whether the savepoint has been committed</summary>
    private bool _committed;

    /// <summary>Create a new savepoint on the given connection</summary>
    public SavepointTransaction(SQLiteConnection s)
    {
        _connection = s;
        // A new Guid in the name keeps nested savepoints distinct, so an inner release or rollback
        // never targets an outer one.
        _name = string.Format(
            CultureInfo.InvariantCulture,
            EmbeddedResources.GetString(652711156),
            Guid.NewGuid().ToString(EmbeddedResources.GetString(652711143)));
        // The savepoint is set in the constructor, so creating the object already starts the
        // nested scope.
        Begin();
    }

    /// <summary>Set the savepoint</summary>
    private void Begin()
    {
        using (var command = new SQLiteCommand(
            string.Format(CultureInfo.InvariantCulture, EmbeddedResources.GetString(652711151), _name),
            _connection))
        {
            command.ExecuteNonQuery();
        }
    }

    /// <summary>See ITransaction.Commit()</summary>
    public override void Commit()
    {
        using (var command = new SQLiteCommand(
            string.Format(CultureInfo.InvariantCulture, EmbeddedResources.GetString(652711131), _name),
            _connection))
        {
            command.ExecuteNonQuery();
        }

        // The flag is set only after the statement succeeded; if Commit throws, Dispose still
        // rolls back.
        _committed = true;
    }

    /// <summary>See ITransaction.Rollback()</summary>
    public override void Rollback()
    {
        // Once committed the savepoint is gone, so a rollback to it is refused.
        if (_committed)
            throw new InvalidOperationException();

        using (var command = new SQLiteCommand(
            string.Format(CultureInfo.InvariantCulture, EmbeddedResources.GetString(652711113), _name),
            _connection))
        {
            command.ExecuteNonQuery();
        }
    }

    /// <summary>Roll back the savepoint if it was not committed</summary>
    protected override void Dispose2(bool fInDispose)
    {
        // Dispose without Commit rolls back, so leaving a using block early undoes the nested
        // work; a committed savepoint is left as is.
        if (fInDispose && !_committed)
            Rollback();
    }
}
