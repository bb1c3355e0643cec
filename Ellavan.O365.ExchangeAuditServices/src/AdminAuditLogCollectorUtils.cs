/*
 * Keeps one process-wide first-in, first-out queue of AuditRecord items that several threads can
 * share, because each call locks the queue instance itself. Enqueue, dequeue and the emptiness
 * check each run one at a time.
 */
using System;
using System.Collections.Generic;

internal static class SyncRecordQueue
{
    private static Queue<AuditRecord> items = new Queue<AuditRecord>();

    public static void EnqueueRecord(AuditRecord item)
    {
        lock (items)
        {
            items.Enqueue(item);
        }
    }

    /// <summary>
    /// Dequeue throws InvalidOperationException when the queue is empty. An IsRecordQueueEmpty
    /// check made just before is not atomic with this call.
    /// </summary>
    public static AuditRecord DequeueRecord()
    {
        lock (items)
        {
            return items.Dequeue();
        }
    }
    public static Boolean IsRecordQueueEmpty()
    {
        lock (items)
        {
            return items.Count == 0;
        }
    }
}

internal sealed class AuditRecord
{
    public AuditRecord Next;
    public Guid Id = Guid.Empty;
    public DateTime Timestamp = DateTime.MinValue;
    public string Source = string.Empty;
    public string Target = string.Empty;
    public string Operation = string.Empty;
    public string Details = string.Empty;
}
