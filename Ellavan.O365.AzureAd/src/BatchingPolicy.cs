/*
 * Decides whether a queue of batched requests should be flushed now: either enough items have
 * gathered or the item at the head has waited past the limit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.O365.AzureAd
{
    public class BatchingPolicy<TRequest, TResult> : IBatchingPolicy<TRequest, TResult>
    {
        private int _batchSize;
        private TimeSpan _maxWaitTime;

        public BatchingPolicy(int batchSize, TimeSpan maxWaitTime)
        {
            this._batchSize = batchSize;
            this._maxWaitTime = maxWaitTime;
        }

        /// <summary>
        /// With batch size 10 and a 5 s limit, three items whose head is 6 s old give true, and 2 s
        /// old give false. A wait exactly equal to the limit is not enough. An empty queue gives
        /// false unless the batch size is zero or less.
        /// </summary>
        public bool Check(Queue<BatchingExecutionItem<TRequest, TResult>> queue)
        {
            if (queue.Count >= _batchSize)
            {
                Trace.TraceInformation(string.Format(ManagementApi.Resources.GraphApiExceptionMessages.TraceRequestBatchingByItemCount, queue.Count, _batchSize));
                return true;
            }

            if (queue.Count > 0)
            {
                var item = queue.Peek();
                var requestTime = DateTime.UtcNow;
                if (requestTime - item.CreationTime > _maxWaitTime)
                {
                    Trace.TraceInformation(string.Format(ManagementApi.Resources.GraphApiExceptionMessages.TraceRequestBatchingByTime, requestTime, item.CreationTime));
                    return true;
                }

                return false;
            }

            return false;
        }
    }
}
