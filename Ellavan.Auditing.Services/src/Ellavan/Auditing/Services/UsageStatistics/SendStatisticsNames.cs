namespace Ellavan.Auditing.Services.UsageStatistics
{
    /// <summary>
    /// Missing from the tree; written from its caller (AuditCoreSenderCreator). The service name is
    /// the one the tree's other usage-statistics sender (070 UsageStatisticSender) opens.
    /// </summary>
    public static class SendStatisticsNames
    {
        public const string SendServiceId = "AuditJournalService";
    }
}
