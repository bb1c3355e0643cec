namespace Ellavan.Auditing.Services.UsageStatistics
{
    /// <summary>
    /// Missing from the tree; written from its implementation (AuditCoreSender) and callers: sends
    /// an item and returns the reply.
    /// </summary>
    public interface ISender<in TItem, out TResult>
    {
        TResult Send(TItem item);
    }
}
