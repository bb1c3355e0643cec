/*
 * Runs a delegate asynchronously through BeginInvoke and waits for it no longer than the timeout.
 * If it finishes in time, EndInvoke returns its result or rethrows its exception. Otherwise a
 * TimeoutException is thrown, and the invocation keeps running. The overloads that take a
 * parameter capture it in a closure and reuse the parameterless forms.
 */
using System;
using System.Threading;

namespace Ellavan.Common.Services
{
    public static class TimeoutExecutionPolicy
    {
        public static void Execute(Action action, TimeSpan timeout)
        {
            IAsyncResult handle = action.BeginInvoke(null, null);

            WaitForInvocation(handle.AsyncWaitHandle, timeout);

            action.EndInvoke(handle);
        }

        public static void Execute<T>(Action<T> action, T param, TimeSpan timeout)
        {
            Execute(() => action(param), timeout);
        }

        public static TResult Execute<TResult>(Func<TResult> func, TimeSpan timeout)
        {
            IAsyncResult handle = func.BeginInvoke(null, null);

            WaitForInvocation(handle.AsyncWaitHandle, timeout);

            return func.EndInvoke(handle);
        }

        public static TResult Execute<T, TResult>(Func<T, TResult> func, T param, TimeSpan timeout)
        {
            return Execute(() => func(param), timeout);
        }

        private static void WaitForInvocation(WaitHandle handle, TimeSpan timeout)
        {
            // Example: a 5-second timeout on work that takes 7 seconds throws after 5 seconds,
            // before EndInvoke is reached.
            if (!handle.WaitOne(timeout))
            {
                throw new TimeoutException("Timeout occurred while waiting for invocation of method.");
            }
        }
    }
}
