using System.Collections.Generic;

namespace Ellavan.Auditing.Services.UsageStatistics
{
    /// <summary>
    /// Missing from the tree; written from its caller (102's AzureUsageService): adds up the
    /// counters it is given by name, keeping the order in which the names first came, and hands
    /// them out as the "Counters" frame of a data collector record.
    /// </summary>
    public class StatisticConsumer : IStatisticConsumer
    {
        private readonly List<string> names = new List<string>();
        private readonly Dictionary<string, long> counters = new Dictionary<string, long>();

        public void Process(NameValueFrame frame)
        {
            if (counters.TryGetValue(frame.Name, out long current))
            {
                counters[frame.Name] = current + frame.Value;
                return;
            }

            names.Add(frame.Name);
            counters.Add(frame.Name, frame.Value);
        }

        public UsageActivityFrame GetCurrentCounters()
        {
            var frame = new UsageActivityFrame("Counters");
            foreach (var name in names)
                frame.Add(name, counters[name]);
            return frame;
        }
    }
}
