namespace Ellavan.Auditing.Services.UsageStatistics
{
    /// <summary>
    /// Missing from the tree; written from its implementation (AuditCoreSender) and callers: sends
    /// an item and returns the reply. Disposable: callers (030 StatisticsSenderWorkItem) dispose the
    /// sender, which owns its service client.
    /// </summary>
    public interface ISender<in TItem, out TResult> : System.IDisposable
    {
        TResult Send(TItem item);
    }
}
