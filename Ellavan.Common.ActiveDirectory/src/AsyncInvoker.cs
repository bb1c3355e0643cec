/*
 * Runs a delegate asynchronously through BeginInvoke and blocks the caller for up to the timeout.
 * If the delegate has not finished by then, it throws TimeoutException; otherwise it collects the
 * result through EndInvoke.
 */
using System;
using System.Threading;

internal static class AsyncInvoker
{
    public static void RunWithTimeout(Action action, TimeSpan timeout)
    {
        IAsyncResult ar = action.BeginInvoke(null, null);

        WaitOrThrow(ar.AsyncWaitHandle, timeout);

        // This line is reached only after completion; EndInvoke rethrows any exception the action
        // threw.
        action.EndInvoke(ar);
    }

    public static void RunWithTimeout<T>(Action<T> action, T param, TimeSpan timeout)
    {
        RunWithTimeout(() => action(param), timeout);
    }

    public static TResult RunWithTimeout<TResult>(Func<TResult> func, TimeSpan timeout)
    {
        IAsyncResult ar = func.BeginInvoke(null, null);

        WaitOrThrow(ar.AsyncWaitHandle, timeout);

        return func.EndInvoke(ar);
    }

    private static void WaitOrThrow(WaitHandle handle, TimeSpan timeout)
    {
        if (!handle.WaitOne(timeout))
            throw new TimeoutException();
    }
}
