/*
 * Read-only property storage whose records are snapshot dump lines; the map and the reader are
 * handed to the base class.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common.Snapshot;

internal sealed class SnapshotPropertiesStorage<T> : ObjectPropertiesReadOnlyStorage<T>
{
    public SnapshotPropertiesStorage(IObjectPropertiesStorageMap<T> map, Ellavan.Common.Services.IO.PositionableStreamReader reader)
        : base(map, reader)
    {
    }

    protected override IObjectPropertiesContext CreateContext(string dump)
    {
        // The position argument is 0 since only mapData.Guid is used below. A dump the factory
        // can't parse gives a null context; otherwise the parsed properties are applied in order
        // to a context keyed by that GUID.
        SnapshotMapData mapData = SnapshotMapDataFactory.Create(dump, 0L);
        if (mapData != null)
        {
            ObjectPropertiesContext context = new ObjectPropertiesContext(mapData.Guid);
            foreach (KeyValuePair<string, string> property in AlertDumpStringConvertor.ParseProperties(dump))
            {
                context.UpdatePropertyValue(property.Key, property.Value);
            }
            return context;
        }
        return null;
    }
}
