using System;
using System.Collections.Generic;
using System.Data.SQLite;

/// <summary>Wrap a pool of SQLiteCommand objects with equal statements</summary>
/// <remarks>Avoids calls to Prepare() when not needed</remarks>
internal sealed class StatementCache : IDisposable
{
    /// <summary>Underlying connection object</summary>
    private readonly SQLiteConnection       _connection;

    /// <summary>Cached pool of prepared statements for reuse</summary>
    private Dictionary<string, SQLiteCommand> _commands = new
        Dictionary<string, SQLiteCommand>();

    /// <summary>Wrap a connection in this class</summary>
    internal StatementCache(SQLiteConnection s)
    {
        _connection = s;
    }

    /// <summary>Return (and prepare if needed) the command</summary>
    ///
    /// <remarks>
    ///     Always cache statements. Prepared statements that were inserted
    ///     into the dictioanry would live as long as the object itself.
    /// </remarks>
    internal SQLiteCommand GetCommand(string commandText)
    {
        return GetCommand(commandText, true);
    }

    /// <summary>Return (and prepare if needed) the command</summary>
    internal SQLiteCommand GetCommand(string commandText, bool cacheStatement)
    {
        SQLiteCommand rv;

        // Lookup is by exact statement text; texts differing only in spacing are prepared and
        // cached separately.
        if (!_commands.TryGetValue(commandText, out rv))
        {
            rv = new SQLiteCommand(commandText, _connection);
            rv.Prepare();

            // With cacheStatement false a lookup hit is still served from the cache, but a new
            // command is not stored and the caller then owns it.
            if (cacheStatement)
                _commands[commandText] = rv;
        }

        // command object could be reused, drop the parameters of the
        // previous use

        rv.Parameters.Clear();

        return rv;
    }

    /// <summary>Dispose of the object</summary>
    public void Dispose()
    {
        Dispose4(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>Dispose of all underlying prepared statements</summary>
    protected void Dispose4(bool fInDispose)
    {
        if (fInDispose)
        {
            // Disposing every pooled command releases its prepared statement; the dictionary is
            // cleared so a second Dispose does nothing more.
            foreach (var v in _commands.Values)
                v.Dispose();
            
            _commands.Clear();
        }
    }
}
