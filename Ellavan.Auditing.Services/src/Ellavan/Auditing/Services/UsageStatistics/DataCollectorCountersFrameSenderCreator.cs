namespace Ellavan.Auditing.Services.UsageStatistics
{
    using Ellavan.AuditCore;

    /// <summary>
    /// Missing from the tree; written from its callers (102 AzureUsageService, 114
    /// MailboxEnumerationWorkflowManager), which hand it to StatisticsSenderWorkItem: each sender
    /// opens its own service client through AuditCoreSenderCreator.
    /// </summary>
    public class DataCollectorCountersFrameSenderCreator : ISenderFactory<DataCollectorCountersFrame, IACNode>
    {
        public ISender<DataCollectorCountersFrame, IACNode> CreateSender()
        {
            return AuditCoreSenderCreator.CreateDataCollectorCountersSender();
        }
    }
}
