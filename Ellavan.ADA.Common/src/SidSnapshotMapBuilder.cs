using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Snapshot;
using System;
using System.Security.Principal;

/// <summary>
/// Builds a snapshot map that keeps object positions indexed by object SID.
/// </summary>
internal sealed class SidSnapshotMapBuilder : IObjectPropertiesMapBuilder<SecurityIdentifier>, IContentsStorage, ISnapshotMapDataStorage
{

    private SidRowStore _Map = new SidRowStore();
    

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
            string sidString = ExtractSidFromEntryString(line);
            if (null != sidString)
            {
                SecurityIdentifier sid = sidString.StartsWith("S-") ? new SecurityIdentifier(sidString) : new SecurityIdentifier(SidHelper.GetSnapshotSidBytes(sidString), 0);

                string objType = ADObject.GetObjectAttribute(line, ADAttributeKeyName.ObjCategory);
                if (!string.IsNullOrEmpty(objType))
                {
                    objType = TypeManager.GetObjectType(objType);
                    if (objType.Equals(TypeManager.User) && !sid.IsAccountSid() && !line.StartsWith(SystemObjectSids.SidHistory) && !line.StartsWith(SystemObjectSids.SidHistoryLegacy))
                    {
                        return;
                    }

                    MapQuery existingValue;
                    if (!_Map.TryQueryMap(sid, out existingValue))
                    {
                        _Map.AddRow(sid, new MapRow() { Position = value.Position });
                    }
                }
            }
        }
    }


    /// <summary>
    /// Clears the generated map.
    /// </summary>
    public void Clear()
    {
        _Map.ClearDomainRows();
    }

    /// <summary>
    /// Builds a map for current snapshot information.
    /// </summary>
    /// <returns>An <see cref="IObjectPropertiesStorageMap&lt;SecurityIdentifier&gt;"/> instance that keeps object properties indexed by <see cref="SecurityIdentifier"/>.</returns>
    public IObjectPropertiesStorageMap<SecurityIdentifier> BuildMap()
    {
        return _Map;
    }

    /// <summary>
    /// Extracts SID string from any AD object string representation.
    /// </summary>
    /// <param name="objectString">AD object representation.</param>
    /// <returns>Extracted SID string.</returns>
    private static string ExtractSidFromEntryString(string objectString)
    {
        int pos = objectString.IndexOf(ADAttributeKeyName.Sid);
        string sidString = null;
        if (pos > 0)
        {

            try
            {
                //В сохраняемых depricated GPO строках конец не 0xD 0xA,
                //а 0xD 0xD 0xA, в связи с чем
                //стринга заканчивается на \r, что, ниже, при создании
                //SIDа вызывает ошибку ArgumentException

                int newLinePos = objectString.IndexOf("\r", pos);
                if (newLinePos > 0)
                {
                    sidString = objectString.Substring(pos + 10, newLinePos - pos - 10);
                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceWarning("Failed to extract SID from '{0}'. {1}", objectString, ex);
            }
        }
        return sidString;
    }
}
