using System.Collections.Generic;

namespace Ellavan.Auditing.Services.UsageStatistics
{
    /// <summary>
    /// Missing from the tree; written from its callers: a named frame of usage values (counters,
    /// system information), each a string, int, bool or a nested frame, kept in the order added.
    /// </summary>
    public class UsageActivityFrame
    {
        private readonly List<KeyValuePair<string, object>> values = new List<KeyValuePair<string, object>>();

        public UsageActivityFrame(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public IList<KeyValuePair<string, object>> Values => values;

        public UsageActivityFrame Add(string name, object value)
        {
            values.Add(new KeyValuePair<string, object>(name, value));
            return this;
        }
    }
}
