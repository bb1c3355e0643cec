/*
 * Starts a delegate asynchronously and blocks until it completes or the timeout passes. On timeout
 * it throws TimeoutException; otherwise EndInvoke rethrows any exception the work raised.
 */
using System;
using System.Threading;

internal sealed class TimedInvoker
{
    public delegate void WorkDelegate();

    public static void InvokeWithTimeout(WorkDelegate work, TimeSpan timeout)
    {
        var asyncResult = work.BeginInvoke(null, null);
        WaitOrThrow(asyncResult.AsyncWaitHandle, timeout);
        work.EndInvoke(asyncResult);
    }

    private static void WaitOrThrow(WaitHandle waitHandle, TimeSpan timeout)
    {
        if (!waitHandle.WaitOne(timeout))
        {
            throw new TimeoutException();
        }
    }
}
