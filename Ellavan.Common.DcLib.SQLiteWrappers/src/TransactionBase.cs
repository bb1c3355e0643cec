using System;

using Transaction = Ellavan.Common.DcLib.SQLiteWrappers.ITransaction;

/// <summary>Base abstract class for all transaction implementations</summary>
internal abstract class TransactionBase : Transaction, IDisposable
{
    /// <summary>Commit the transaction</summary>
    public abstract void Commit();
    
    /// <summary>Rollback the transaction</summary>
    public abstract void Rollback();
    
    /// <summary>Release the transaction</summary>
    protected abstract void Dispose2(bool fInDispose);

    /// <summary>Transaction object could get disposed</summary>
    public void Dispose()
    {
        // Subclasses decide whether Dispose commits nothing, rolls back, or releases the
        // underlying transaction.
        Dispose2(true);
        GC.SuppressFinalize(this);
    }
}
