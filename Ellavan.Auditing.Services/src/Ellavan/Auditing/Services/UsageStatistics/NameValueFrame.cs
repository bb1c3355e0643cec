namespace Ellavan.Auditing.Services.UsageStatistics
{
    /// <summary>
    /// Missing from the tree; written from its caller (102's AzureUsageService): one named
    /// counter value handed to a StatisticConsumer.
    /// </summary>
    public class NameValueFrame
    {
        public NameValueFrame(string name, long value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public long Value { get; }
    }
}
