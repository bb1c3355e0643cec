/*
 * Base for database operators that each own one SQLite connection and share a reader-writer lock
 * with the store that created them. A cancellation source is wrapped as the library's token.
 * Cancel both signals that token and interrupts the connection's running command, so later checks
 * throw. Disposal releases the source and the connection exactly once.
 */
#region Using directives

using Ellavan.Common.DcLib.SQLiteWrappers;
using Ellavan.Common.DcLib.Utils;
using Ellavan.Common.SitLib.Utils;
using System;
using System.Threading;

#endregion


namespace Ellavan.Common.DcLib.Storage
{


public class DbOperatorBase : IDisposable
{
    protected readonly ISQLiteConnection conn;
    protected readonly AsyncRwLock rwLock;
    protected CancellationTokenSource cts;
    protected ICancellationToken cancelToken;
    protected bool disposedValue = false;

    public DbOperatorBase(ISQLiteConnection conn, AsyncRwLock rwLock)
    {
        this.conn = conn;
        this.rwLock = rwLock;
        cts = new CancellationTokenSource();
        cancelToken = CancellationAdapter.ToCancellationToken(cts.Token);
    }

    protected void CheckDisposedOrCancelled()
    {
        if ( disposedValue )
            throw new ObjectDisposedException(nameof(DbOperatorBase));
        ThrowIfCancellationRequested();
    }

    /// <summary>
    /// The source is replaced only when it was cancelled, so an operator can work again after
    /// Cancel while an uncancelled token stays in place.
    /// </summary>
    internal void ResetCancellation()
    {
        if ( !cts.IsCancellationRequested )
            return;
        cts.Dispose();
        cts = new CancellationTokenSource();
        cancelToken = CancellationAdapter.ToCancellationToken(cts.Token);
    }

    protected void ThrowIfCancellationRequested()
    {
        cancelToken.ThrowIfCancellationRequested();
    }

    public void Cancel()
    {
        cts.Cancel();
        if ( conn != null )
            conn.Cancel();
    }

    /// <summary>
    /// Repeat calls return at once; the connection is owned here and is disposed together with the
    /// operator.
    /// </summary>
    protected virtual void Dispose( bool disposing )
    {
        if ( disposedValue )
            return;

        if ( disposing )
        {
            cts.Dispose();
            if ( conn != null )
                ((IDisposable) conn).Dispose();
        }

        disposedValue = true;

    }


    public void Dispose()
    {
        Dispose(true);
    }

}

}
