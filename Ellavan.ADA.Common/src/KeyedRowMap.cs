using System.Collections;
using System.Collections.Generic;

using Ellavan.ADA.Common.Snapshot;

/// <summary>
/// Provides standard object property maps based on dictionaries for internal purposes only.
/// </summary>
/// <typeparam name="TKey">A type of the input key.</typeparam>
internal sealed class KeyedRowMap<TKey> : IObjectPropertiesStorageMap<TKey>, IEnumerable<MapRow>
{
    /// <summary>
    /// Add throws on a duplicate key, unlike the SID store, which skips duplicates.
    /// </summary>
    private readonly IDictionary<TKey, MapRow> _cache = new Dictionary<TKey, MapRow>();

    public bool TryQueryMap(TKey key, out MapQuery mapQuery)
    {
        mapQuery = null;

        if (this._cache.TryGetValue(key, out var row))
        {
            mapQuery = new MapQuery(row);
            return true;
        }

        return false;
    }

    public IEnumerator<MapRow> GetEnumerator() => (this._cache.Values.GetEnumerator());

    IEnumerator IEnumerable.GetEnumerator() => (GetEnumerator());

    internal void AddRow(TKey key, MapRow row) => this._cache.Add(key, row);

    internal void Clear() => this._cache.Clear();
}
