using System.Collections.Generic;

using Ellavan.NOMBA.ExchangeWorker.MailboxAuditLogCollector;

namespace Ellavan.NOMBA.ExchangeWorker
{
    /// <summary>
    /// Holds mailbox collect params for workers to take one at a time; every access locks the same
    /// queue object, so calls from several threads do not interleave.
    /// </summary>
    internal static class MailboxQueue
    {
        private static Queue<SingleMailboxCollectParams> queue = new Queue<SingleMailboxCollectParams>();

        /// <summary>
        /// Put collect params to the collect mailbox queue.
        /// </summary>
        /// <param name="param">collect params.</param>
        public static void Queue(SingleMailboxCollectParams param)
        {
            lock (queue)
            {
                queue.Enqueue(param);
            }
        }

        /// <summary>
        /// Get collect params from collect mailbox queue.
        /// </summary>
        /// <returns>param collect params.</returns>
        public static SingleMailboxCollectParams Dequeue()
        {
            lock (queue)
            {
                // Throws InvalidOperationException when the queue is empty; checking IsEmpty first
                // does not help across threads, since another caller can dequeue in between.
                return queue.Dequeue();
            }
        }

        /// <summary>
        /// Check is queue still contains any mailbox params.
        /// </summary>
        /// <returns>if queue contains no collection params returns true, otherwise false.</returns>
        public static bool IsEmpty()
        {
            lock (queue)
            {
                // The result can be stale as soon as the lock is released.
                return queue.Count == 0;
            }
        }
    }
}
