/*
 * Collects, for each snapshot dump line, the object GUID it describes and its position in the
 * dump, and hands these out as two views. Lines are filtered by object class before they are
 * stored. Entries are keyed by the map data's GUID, and GetPropertyStorageMap re-keys them by
 * object GUID for property lookups. Clear empties the store for reuse.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Snapshot;

internal sealed class ContentsStorage : IContentsStorage, ISnapshotMapDataStorage
{
    /// <summary>
    /// Keyed by SnapshotMapData.Guid; Dictionary.Add throws on a repeated key, so each map GUID may
    /// be appended only once.
    /// </summary>
    private readonly IDictionary<Guid, ContentEntry> _entries = new Dictionary<Guid, ContentEntry>();

    public void Append(string dump, long position)
    {
        // A null result from the factory is ignored by the overload below.
        SnapshotMapData mapData = SnapshotMapDataFactory.Create(dump, position);
        Append(mapData, dump);
    }

    private static void AddEntry(IDictionary<Guid, ContentEntry> entries, Guid objectId, SnapshotMapData mapData)
    {
        ContentEntry entry = new ContentEntry();
        entry.SetObjectId(objectId);
        // Only Position is set; the other MapRow fields keep their default values.
        MapRow row = default(MapRow);
        row.Position = mapData.Position;
        entry.SetRow(row);
        entries.Add(mapData.Guid, entry);
    }

    public void Append(SnapshotMapData mapData, string dump)
    {
        if (mapData == null)
            return;

        string objectClass = ADObject.GetObjectAttribute(dump, ResourceStrings.GetString(-1403024125));
        // A dump with no object class is kept; a dump with a class is kept only when its mapped
        // type matches the configured type.
        if (!string.IsNullOrEmpty(objectClass))
        {
            if (!Ellavan.Common.Services.StringExtensions.EqualsOrdinalIgnoreCase(TypeManager.GetObjectType(objectClass), ResourceStrings.GetString(-1403016113)))
                return;
        }

        string objectId = ADObject.GetObjectAttribute(dump, ResourceStrings.GetString(-1403142777));
        if (objectId != null)
        {
            Guid id;
            // A value that does not parse leaves id as Guid.Empty, and the entry is still stored.
            Guid.TryParse(objectId, out id);
            AddEntry(_entries, id, mapData);
        }
    }

    public IDictionary<Guid, Guid> GetPositions()
    {
        Dictionary<Guid, Guid> positions = new Dictionary<Guid, Guid>();
        foreach (KeyValuePair<Guid, ContentEntry> entry in _entries)
        {
            // Includes entries whose object GUID is empty.
            positions.Add(entry.Key, entry.Value.GetObjectId());
        }
        return positions;
    }

    public IObjectPropertiesStorageMap<Guid> GetPropertyStorageMap()
    {
        ObjectPropertiesMap<Guid> map = new ObjectPropertiesMap<Guid>();
        foreach (KeyValuePair<Guid, ContentEntry> entry in _entries)
        {
            // Entries with an unparsed object id are left out of the map.
            if (entry.Value.GetObjectId() == Guid.Empty)
                continue;
            map.AddRow(entry.Value.GetObjectId(), entry.Value.GetRow());
        }
        return map;
    }

    public void Clear()
    {
        _entries.Clear();
    }

    private sealed class ContentEntry
    {
        private Guid _objectId;
        private MapRow _row;

        public Guid GetObjectId()
        {
            return _objectId;
        }

        public void SetObjectId(Guid objectId)
        {
            _objectId = objectId;
        }

        public MapRow GetRow()
        {
            return _row;
        }

        public void SetRow(MapRow row)
        {
            _row = row;
        }
    }
}
