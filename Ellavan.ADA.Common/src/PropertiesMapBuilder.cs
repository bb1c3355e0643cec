using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Snapshot;

/// <summary>
/// Written from its callers (PropertyValueStorageFactory, SnapshotStorageHolderCreatorFactory) after
/// SnapshotMapBuilder2: indexes snapshot objects by their distinguished name, storing only each
/// object's position.
/// </summary>
internal sealed class PropertiesMapBuilder : IObjectPropertiesMapBuilder<string>, IContentsStorage, ISnapshotMapDataStorage
{
    private readonly ObjectPropertiesMap<string> _map = new ObjectPropertiesMap<string>();

    public void Append(SnapshotMapData mapData, string xmlObject)
    {
        if (mapData == null)
            return;

        // Objects without a distinguished name are left out of the map.
        string distinguishedName = ADObject.GetObjectAttribute(xmlObject, ADProp.DistinguishedName);
        if (!string.IsNullOrEmpty(distinguishedName))
            _map.AddRow(distinguishedName, new MapRow { Position = mapData.Position });
    }

    public void Append(string contents, long position)
    {
        Append(SnapshotMapDataFactory.Create(contents, position), contents);
    }

    public void Clear()
    {
        _map.Clear();
    }

    public IObjectPropertiesStorageMap<string> BuildMap()
    {
        return _map;
    }
}
