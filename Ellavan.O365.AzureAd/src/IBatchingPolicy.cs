using System.Collections.Generic;

namespace Ellavan.O365.AzureAd
{
    /// <summary>
    /// Base interface for dispatcher batching policies
    /// </summary>
    /// <typeparam name="TRequest">Request type</typeparam>
    /// <typeparam name="TResult">Response type</typeparam>
    public interface IBatchingPolicy<TRequest, TResult>
    {
        /// <summary>
        /// Checks if a batch can be formed according to policy's rules
        /// </summary>
        /// <param name="queue">Queue with execution items</param>
        /// <returns>True if a batch can be formed, False otherwise</returns>
        bool Check(Queue<BatchingExecutionItem<TRequest, TResult>> queue);
    }
}
