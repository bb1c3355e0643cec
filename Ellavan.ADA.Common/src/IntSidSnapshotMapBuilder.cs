using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Snapshot;
using System;
using System.Security.Principal;

/// <summary>
/// Builds a snapshot map that keeps object positions indexed by a numeric object identifier.
/// </summary>
internal sealed class IntSidSnapshotMapBuilder : IObjectPropertiesMapBuilder<int>, IContentsStorage, ISnapshotMapDataStorage
{
    private ObjectPropertiesMap<int> _Map = new ObjectPropertiesMap<int>();

    /// <summary>
    /// Appends <see cref="SnapshotMapData"/> information to the map.
    /// </summary>
    /// <param name="line">Line from the snapshot file.</param>
    /// <param name="position">Line's position.</param>
    public void Append(string line, long position)
    {
        SnapshotMapData mapData = SnapshotMapDataFactory.Create(line, position);
        Append(mapData, line);
    }

    /// <summary>
    /// Appends <see cref="SnapshotMapData"/> information to the map.
    /// </summary>
    /// <param name="value"><see cref="SnapshotMapData"/> instance (or <c>null</c>, in which case nothing is appended).</param>
    /// <param name="line">Line from the snapshot file.</param>
    public void Append(SnapshotMapData value, string line)
    {
        if (null != value)
        {
            string sidString = ADObject.GetObjectAttribute(line, ADAttributeKeyName.Sid);
            if (null != sidString)
            {
                string objType = ADObject.GetObjectAttribute(line, ADAttributeKeyName.ObjCategory);
                if (null != objType)
                {
                    SecurityIdentifier sid = new SecurityIdentifier(SidHelper.GetSnapshotSidBytes(sidString), 0);
                    string idString = ADObject.GetObjectAttribute(line, ResourceStrings.GetString(-1403143296));
                    int id = string.IsNullOrEmpty(idString) ? 0 : Convert.ToInt32(idString);
                    objType = TypeManager.GetObjectType(objType);
                    if (objType.Equals(TypeManager.User) && !sid.IsAccountSid() && !line.StartsWith(SystemObjectSids.SidHistory) && !line.StartsWith(SystemObjectSids.SidHistoryLegacy))
                    {
                        return;
                    }

                    _Map.AddRow(id, new MapRow() { Position = value.Position });
                }
            }
        }
    }

    /// <summary>
    /// Builds a map for current snapshot information.
    /// </summary>
    public IObjectPropertiesStorageMap<int> BuildMap()
    {
        return _Map;
    }

    /// <summary>
    /// Clears the generated map.
    /// </summary>
    public void Clear()
    {
        _Map.Clear();
    }
}
