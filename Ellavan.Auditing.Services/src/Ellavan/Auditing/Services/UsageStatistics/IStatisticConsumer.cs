namespace Ellavan.Auditing.Services.UsageStatistics
{
    /// <summary>
    /// Missing from the tree; written from its callers (114's MailboxEnumerationWorkflowManager):
    /// takes the named counters a collector counts.
    /// </summary>
    public interface IStatisticProcessor
    {
        void Process(NameValueFrame frame);
    }

    /// <summary>
    /// Missing from the tree; written from its callers (114's MailboxEnumerationWorkflowManager):
    /// a statistic processor that hands out the counters it added up.
    /// </summary>
    public interface IStatisticConsumer : IStatisticProcessor
    {
        UsageActivityFrame GetCurrentCounters();
    }
}
