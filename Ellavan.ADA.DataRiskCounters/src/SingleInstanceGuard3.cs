/*
 * MoveNext reports whether a named single instance can be taken right now. It creates a
 * SingleInstance, calls TryMakeSingleInstance with 0, and disposes the instance before returning.
 * Any exception is traced and yields false.
 */
using System;
using System.Diagnostics;
using Ellavan.Common.Services.Threading;

sealed class SingleInstanceGuard3 : IDisposableCursor, IDisposable
{
    public void Dispose()
    {
    }

    public bool MoveNext()
    {
        try
        {
            using (var instance = new SingleInstance(ResourceStrings.GetString(761927976)))
            {
                var acquired = instance.TryMakeSingleInstance(0);

                return acquired;
            }
        }
        catch (Exception ex)
        {
            Trace.TraceWarning(ResourceStrings.GetString(761929441), ex);
        }

        return false;
    }
}
