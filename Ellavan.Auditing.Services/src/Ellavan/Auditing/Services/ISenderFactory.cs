namespace Ellavan.Auditing.Services
{
    using Ellavan.Auditing.Services.UsageStatistics;

    /// <summary>
    /// Missing from the tree; written from its caller (030 StatisticsSenderWorkItem) and the
    /// creator 102 and 114 hand in (DataCollectorCountersFrameSenderCreator): each call returns a
    /// new sender, which the caller disposes after sending.
    /// </summary>
    public interface ISenderFactory<in TItem, out TResult>
    {
        ISender<TItem, TResult> CreateSender();
    }
}
