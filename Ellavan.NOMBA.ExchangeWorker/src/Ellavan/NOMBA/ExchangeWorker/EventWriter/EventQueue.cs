using System.Collections.Generic;

namespace Ellavan.NOMBA.ExchangeWorker.EventWriter
{
    /// <summary>
    /// Holds the batches of collected events that the collectors hand to the writer; every access
    /// locks the same queue object, as MailboxQueue does.
    /// </summary>
    internal static class EventQueue
    {
        private static Queue<List<MailboxAuditLogEvent>> queue = new Queue<List<MailboxAuditLogEvent>>();

        /// <summary>
        /// Put a batch of events to the write queue.
        /// </summary>
        public static void Queue(List<MailboxAuditLogEvent> events)
        {
            lock (queue)
            {
                queue.Enqueue(events);
            }
        }

        /// <summary>
        /// Takes the next batch, or null when the queue is empty.
        /// </summary>
        public static List<MailboxAuditLogEvent> Dequeue()
        {
            lock (queue)
            {
                return queue.Count == 0 ? null : queue.Dequeue();
            }
        }

        /// <summary>
        /// Check is queue still contains any events to write.
        /// </summary>
        public static bool IsEmpty()
        {
            lock (queue)
            {
                return queue.Count == 0;
            }
        }
    }
}
