using System.Collections.Generic;
using System.Linq;

using Ellavan.ADA.Common.Snapshot;

/// <summary>
/// Groups MapRow entries under a key, keeping every row added for that key in insertion order. Rows
/// are added one at a time or in batches, looked up per key through TryQueryMap, and enumerated as
/// one flat sequence.
/// </summary>
internal sealed class ObjectPropertiesMap<T0> : IObjectPropertiesStorageMap<T0>, IEnumerable<MapRow>
{
    private IDictionary<T0, List<MapRow>> storage = new Dictionary<T0, List<MapRow>>();

    public ObjectPropertiesMap()
    {
    }
    public bool TryQueryMap(T0 guid, out MapQuery map)
    {
        map = null;
        List<MapRow> list;
        // An unknown key leaves map null and returns false; no empty entry is created.
        if (!storage.TryGetValue(guid, out list)) return false;
        map = new MapQuery(list);
        return true;
    }
    internal void AddRow(T0 guid, MapRow newMap)
    {
        List<MapRow> listOfMap;
        if (storage.TryGetValue(guid, out listOfMap))
        {
            listOfMap.Add(newMap);
        }
        else
        {
            storage.Add(guid, new List<MapRow> { newMap });
        }
    }
    internal void AddRows(T0 guid, IEnumerable<MapRow> newMaps)
    {
        List<MapRow> listOfMap;
        if (storage.TryGetValue(guid, out listOfMap))
        {
            listOfMap.AddRange(newMaps);
        }
        else
        {
            // The first batch for a new key is copied into a new list, so a key added with an
            // empty sequence still exists and TryQueryMap returns true for it.
            storage.Add(guid, new List<MapRow>(newMaps));
        }
    }
    internal void Clear()
    {
        storage.Clear();
    }
    #region IEnumerable Members
    public System.Collections.Generic.IEnumerator<MapRow> GetEnumerator()
    {
        // Rows come out grouped by key, keys in dictionary order and rows within a key in the
        // order they were added.
        return storage.SelectMany(x => x.Value).GetEnumerator();
    }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }
    #endregion
}
