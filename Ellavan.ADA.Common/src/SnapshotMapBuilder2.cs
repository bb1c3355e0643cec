/*
 * Builds a map from object type to positions. A row is added for each appended object whose type
 * attribute can be read and resolved through TypeManager. BuildMap returns the live map itself,
 * not a copy.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Snapshot;

internal sealed class SnapshotMapBuilder2 : IObjectPropertiesMapBuilder<string>, IContentsStorage, ISnapshotMapDataStorage
{
    private ObjectPropertiesMap<string> _map = new ObjectPropertiesMap<string>();
    public void Append(SnapshotMapData mapData, string xmlObject)
    {
        if (mapData == null)
            return;

        string type = ADObject.GetObjectAttribute(xmlObject, ResourceStrings.GetString(-1403024125));
        // Objects with no type attribute are skipped without error.
        if (!string.IsNullOrEmpty(type))
        {
            type = TypeManager.GetObjectType(type);
            _map.AddRow
            (
                type,
                new MapRow()
                {
                    Position = mapData.Position
                }
            );
        }
    }
    public void Clear()
    {
        // This empties the same instance that an earlier BuildMap call returned.
        _map.Clear();
    }

    public void Append(string dN, long position)
    {
        SnapshotMapData snapshotMapData = SnapshotMapDataFactory.Create(dN, position);
        // The dN string is passed as the text the type attribute is read from.
        this.Append(snapshotMapData, dN);
    }
    public IObjectPropertiesStorageMap<string> BuildMap()
    {
        return _map;
    }
}
