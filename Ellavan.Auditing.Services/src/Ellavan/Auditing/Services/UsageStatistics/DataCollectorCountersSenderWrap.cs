using Ellavan.AuditCore;

namespace Ellavan.Auditing.Services.UsageStatistics
{
    /// <summary>
    /// Missing from the tree; written from its caller (AuditCoreSenderCreator). Sends a data
    /// collector's counters as one "DataCollectorCounters" frame, with the value names the
    /// collectors' statistics records use (126, 147).
    /// </summary>
    public class DataCollectorCountersSenderWrap : ISender<DataCollectorCountersFrame, IACNode>
    {
        private readonly ISender<UsageActivityFrame, IACNode> sender;

        public DataCollectorCountersSenderWrap(ISender<UsageActivityFrame, IACNode> sender)
        {
            this.sender = sender;
        }

        public IACNode Send(DataCollectorCountersFrame item)
        {
            var frame = new UsageActivityFrame("DataCollectorCounters")
                .Add("ProductId", item.ProductId)
                .Add("MonitoringPlan", item.MonitoringPlanId)
                .Add("ScopeItem", item.ScopeItemId)
                .Add("SystemInformation", item.SystemInformation)
                .Add("Counters", item.Counters);
            return sender.Send(frame);
        }

        public void Dispose()
        {
            sender.Dispose();
        }
    }
}
