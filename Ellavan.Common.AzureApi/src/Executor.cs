/*
 * Abstract base whose two Execute methods run a function or action and are documented to throw
 * TimeoutException when the limit is exceeded.
 */
using System;

namespace Ellavan.Common.AzureApi
{
    public abstract class Executor
    {
        /// <exception cref="TimeoutException">When exceeded</exception>
        public abstract TResult Execute<TResult>(Func<TResult> func);

        /// <exception cref="TimeoutException">When exceeded</exception>
        public abstract void Execute(Action action);
    }
}
