/*
 * Holds a source and source patterns per host item key; add, remove and pattern updates each
 * return a bool, and RemoveObsoleteItems takes the current keys and returns a read-only key
 * collection.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.O365.Spa.Core.DataClassification
{
    public interface ISpSourceHolder
    {
        bool AddSource(string source, HostItemKey itemKey);

        bool RemoveSource(HostItemKey itemKey);

        bool UpdateSourcePatterns(HashSet<string> patterns, HostItemKey itemKey);

        IReadOnlyCollection<HostItemKey> RemoveObsoleteItems(IReadOnlyList<HostItemKey> currentItemKeys);
    }
}
