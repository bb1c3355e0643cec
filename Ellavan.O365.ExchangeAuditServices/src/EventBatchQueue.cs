/*
 * Keeps one process-wide first-in, first-out queue of mailbox event batches, shared across threads
 * under a lock on the queue. Null or empty batches are dropped before locking. Count() enumerates
 * the sequence here, so a lazy sequence is enumerated again by whoever dequeues it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.ExchangeServer.MailboxAuditLog;

internal static class EventBatchQueue
{
    private static Queue<IEnumerable<MailboxAuditLogEvent>> items = new Queue<IEnumerable<MailboxAuditLogEvent>>();

    public static void EnqueueBatch(IEnumerable<MailboxAuditLogEvent> item)
    {
        if (item == null || item.Count() == 0)
            return;

        lock (items)
        {
            items.Enqueue(item);
        }
    }

    public static IEnumerable<MailboxAuditLogEvent> DequeueBatch()
    {
        lock (items)
        {
            return items.Dequeue();
        }
    }

    public static Boolean HasNoBatches()
    {
        lock (items)
        {
            return items.Count == 0;
        }
    }
}
