/*
 * Runs a delegate asynchronously through BeginInvoke and waits up to the given timeout. On expiry
 * it throws TimeoutException; otherwise EndInvoke returns the result or rethrows the delegate's
 * exception. The overloads that take an argument wrap it in a closure and reuse the parameterless
 * versions.
 */
using System;
using System.Threading;

namespace Ellavan.Common.Services
{
    internal static class TimeoutExecutionPolicy
    {
        #region Executors with return value
        public static TResult Execute<TResult>(Func<TResult> function, TimeSpan operationTimeout)
        {
            var caller = function.BeginInvoke(null, null);
            AwaitResult(caller.AsyncWaitHandle, operationTimeout);
            return function.EndInvoke(caller);
        }

        public static TResult Execute<T, TResult>(Func<T, TResult> function, T arg, TimeSpan operationTimeout)
        {
            return Execute(() => function(arg), operationTimeout);
        }
        #endregion

        #region Executors without return value
        public static void Execute(Action action, TimeSpan operationTimeout)
        {
            var caller = action.BeginInvoke(null, null);
            AwaitResult(caller.AsyncWaitHandle, operationTimeout);
            action.EndInvoke(caller);

        }

        public static void Execute<T>(Action<T> action, T arg, TimeSpan operationTimeout)
        {
            Execute(() => action(arg), operationTimeout);
        }
        #endregion

        #region Helpers
        private static void AwaitResult(WaitHandle wh, TimeSpan operationTimeout)
        {
            // The timeout does not cancel the delegate, which keeps running, and EndInvoke is not
            // reached in that case.
            if (!wh.WaitOne(operationTimeout))
                throw new TimeoutException("The operation has timed out");
        }
        #endregion
    }
}
