/*
 * Maps names, case-insensitively, to row collectors, creating a collector the first time a name is
 * requested; GetAll returns the live values of the map.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.Common.ActiveDirectory;

internal sealed class ObjectTypeRegistry
{
    private readonly Dictionary<string, DataRowCollector> _collectors;

    public ObjectTypeRegistry()
    {
        _collectors = new Dictionary<string, DataRowCollector>(StringComparer.OrdinalIgnoreCase);
    }

    public DataRowCollector GetOrCreate(string name)
    {
        DataRowCollector collector;
        // Names that differ only in case return the same collector.
        if (!_collectors.TryGetValue(name, out collector))
        {
            collector = new DataRowCollector(name);
            _collectors.Add(name, collector);
        }

        return collector;
    }

    public IEnumerable<DataRowCollector> GetAll()
    {
        return _collectors.Values;
    }
}
