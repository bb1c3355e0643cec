/*
 * Runs a delegate and repeats it after each exception until it succeeds or the attempts run out,
 * with no delay between attempts. The two core overloads hold the loop; the others pass a null
 * handler or wrap a single argument in a closure. A call makes at most retryCount + 1 attempts and
 * rethrows the original exception after the last failure.
 */
using System;

namespace Ellavan.Common.Services
{
    public static class RetryExecutionPolicy
    {
        /// <summary>
        /// Example with retryCount 2: failures on attempts 1 and 2 call errorHandler, and a third
        /// failure sees 3 &gt; 2 and rethrows. A zero or negative retryCount gives a single
        /// attempt.
        /// </summary>
        public static void Execute(Action action, int retryCount, Action<Exception> errorHandler)
        {
            var retries = 0;
            do
            {
                retries++;
                try
                {
                    action();
                    break;
                }
                catch (Exception exception)
                {
                    if (retries > retryCount)
                    {
                        throw;
                    }

                    // Runs only for failures that will be retried, so the final exception goes to
                    // the caller, not to the handler; a null handler is skipped.
                    errorHandler?.Invoke(exception);
                }
            } while (retries <= retryCount);
        }

        public static TResult Execute<TResult>(Func<TResult> func,
            int retryCount, Action<Exception> errorHandler)
        {
            var retries = 0;
            TResult result = default(TResult);
            do
            {
                retries++;
                try
                {
                    result = func();
                    break;
                }
                catch (Exception exception)
                {
                    if (retries > retryCount)
                    {
                        throw;
                    }

                    errorHandler?.Invoke(exception);
                }
            } while (retries <= retryCount);

            return result;
        }

        public static void Execute(Action action, int retryCount)
        {
            Execute(action, retryCount, null);
        }

        public static void Execute<T>(Action<T> action, T param, int retryCount)
        {
            Execute(action, param, retryCount, null);
        }

        public static TResult Execute<TResult>(Func<TResult> func, int retryCount)
        {
            return Execute(func, retryCount, null);
        }

        public static TResult Execute<T, TResult>(Func<T, TResult> func, T param, int retryCount)
        {
            return Execute(func, param, retryCount, null);
        }

        public static void Execute<T>(Action<T> action, T param, int retryCount, Action<Exception> errorHandler)
        {
            Execute(() => action(param), retryCount, errorHandler);
        }

        public static TResult Execute<T, TResult>(Func<T, TResult> func, T param, int retryCount, Action<Exception> errorHandler)
        {
            return Execute(() => func(param), retryCount, errorHandler);
        }
    }
}
