/*
 * Indexes snapshot positions by container for computer and user objects. Append classifies each
 * item as a computer or a user from its object class, or, when the item has no class, from the
 * name attribute of its parent. It then records the item's position under each name reached by
 * walking a shared child-to-parent name tree upward from the item's parent container.
 * BuildObjectPropertiesMap later resolves each container name to an object id through the
 * properties storage and copies the collected rows into a map keyed by id. Clear empties the two
 * row maps but keeps the name tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.Common.ActiveDirectory;

internal sealed class SnapshotMapStorage : IContentsStorage, ISnapshotMapDataStorage
{
    /// <summary>
    /// Maps a container name to the positions of computer items below it.
    /// </summary>
    private readonly IDictionary<string, List<MapRow>> computers = new Dictionary<string, List<MapRow>>();
    /// <summary>
    /// Maps a container name to the positions of user items below it.
    /// </summary>
    private readonly IDictionary<string, List<MapRow>> users = new Dictionary<string, List<MapRow>>();
    /// <summary>
    /// Maps a child name to its parent name. A name becomes a key only once it has a parent, so the
    /// topmost name of a chain is never a key.
    /// </summary>
    private readonly IDictionary<string, string> objectNameToDistinguishedName = new Dictionary<string, string>();

    #region IDataStorage

    /// <summary>
    /// Containers with no matching properties are skipped, so their rows are dropped. The user map
    /// is read only when usersEnabled is set.
    /// </summary>
    public IObjectPropertiesStorageMap<Guid> BuildObjectPropertiesMap(IObjectPropertiesReadOnlyStorage<string> propertiesStorage, bool usersEnabled)
    {
        var storageMap = new ObjectPropertiesMap<Guid>();

        foreach (var entry in computers)
        {
            // Only the first properties record for a name is used.
            var properties = propertiesStorage.GetObjectProperties(entry.Key).FirstOrDefault();
            if (properties == null)
            {
                continue;
            }

            storageMap.AddRows(properties.ObjectId, entry.Value);
        }

        if (usersEnabled)
        {
            foreach (var entry in users)
            {
                var properties = propertiesStorage.GetObjectProperties(entry.Key).FirstOrDefault();
                if (properties != null)
                {
                    storageMap.AddRows(properties.ObjectId, entry.Value);
                }
            }
        }

        return storageMap;
    }

    public void Append(string distinguishedName, long position)
    {
        // If the factory returns null, the Append overload below ignores it.
        var mapData = SnapshotMapDataFactory.Create(distinguishedName, position);

        Append(mapData, distinguishedName);
    }

    public void Clear()
    {
        computers.Clear();
        users.Clear();
    }

    #endregion

    /// <summary>
    /// Handles items without an object class. The parent's name attribute decides between computers
    /// and users, and anything else is dropped.
    /// </summary>
    private void AppendContainerDataToTree(string distinguishedName, SnapshotMapData mapData)
    {
        var parentDistinguishedName = ADObject.GetObjectAttribute(distinguishedName, ResourceStrings.GetString(-1403023491));

        if (string.IsNullOrEmpty(parentDistinguishedName)) return;

        var dn = new DistinguishedName(parentDistinguishedName);
        if (dn.NameAttribute.Equals(ResourceStrings.GetString(-1403143170)))
        {
            SnapshotMapStorage.AppendToMap(distinguishedName, mapData, computers, objectNameToDistinguishedName);
        }
        else if (dn.NameAttribute.Equals(ResourceStrings.GetString(-1403143177)))
        {
            SnapshotMapStorage.AppendToMap(distinguishedName, mapData, users, objectNameToDistinguishedName);
        }
    }

    /// <summary>
    /// Items whose class matches neither compared type are ignored.
    /// </summary>
    public void Append(SnapshotMapData mapData, string distinguishedName)
    {
        if (mapData == null)
        {
            return;
        }

        String objectClass = ADObject.GetObjectAttribute(distinguishedName, ResourceStrings.GetString(-1403024125));
        if (String.IsNullOrEmpty(objectClass))
        {
            AppendContainerDataToTree(distinguishedName, mapData);
            return;
        }

        // A match on either the mapped type of the whole class value or on its last listed class
        // is enough, and the comparisons ignore case.
        if (String.Equals(TypeManager.GetObjectType(objectClass),
                         ResourceStrings.GetString(-1403016113), StringComparison.OrdinalIgnoreCase) ||
            String.Equals(GetLastObjectClass(objectClass),
                         ResourceStrings.GetString(-1403016113), StringComparison.OrdinalIgnoreCase))
        {
            SnapshotMapStorage.AppendToMap(distinguishedName, mapData, computers, objectNameToDistinguishedName);
        }
        else if (String.Equals(TypeManager.GetObjectType(objectClass),
                        ResourceStrings.GetString(-1403022292), StringComparison.OrdinalIgnoreCase) ||
           String.Equals(GetLastObjectClass(objectClass),
                        ResourceStrings.GetString(-1403022292), StringComparison.OrdinalIgnoreCase))
        {
            SnapshotMapStorage.AppendToMap(distinguishedName, mapData, users, objectNameToDistinguishedName);
        }
    }

    /// <summary>
    /// Does nothing when the item has no parent attribute. Otherwise it registers the parent's
    /// chain only if the parent is not yet in the tree, so each chain is built once and later items
    /// reuse it.
    /// </summary>
    private static void AppendToMap(string distinguishedName, SnapshotMapData mapData, IDictionary<string, List<MapRow>> map, IDictionary<string, string> nameToDistinguishedName)
    {
        var ouDistinguishedName = ADObject.GetObjectAttribute(distinguishedName, ResourceStrings.GetString(-1403023491));
        if (String.IsNullOrEmpty(ouDistinguishedName))
        {
            return;
        }

        if (!nameToDistinguishedName.ContainsKey(ouDistinguishedName))
        {
            var objectName = new DistinguishedName(ouDistinguishedName);
            AppendToTree(objectName, nameToDistinguishedName);
        }

        // The keys are produced lazily, after the tree update above, so the walk sees the new
        // links.
        var keys = GetTreeKeys(ouDistinguishedName, nameToDistinguishedName);

        AppendMapData(keys, mapData, map);

    }

    /// <summary>
    /// Follows child-to-parent links from the given name and yields each parent, but not the
    /// starting name itself. With links A→B and B→C, starting at A yields B and then C, and stops
    /// because C has no link.
    /// </summary>
    private static IEnumerable<string> GetTreeKeys(string distinguishedName, IDictionary<string, string> nameToDistinguishedName)
    {
        var currentKey = distinguishedName;

        while (nameToDistinguishedName.ContainsKey(currentKey))
        {
            currentKey = nameToDistinguishedName[currentKey];
            yield return currentKey;
        }
    }

    /// <summary>
    /// Links each name to its parent while walking upward. It stops when a parent is already a key,
    /// so an existing chain is joined rather than rebuilt, or when there is no parent.
    /// </summary>
    private static void AppendToTree(DistinguishedName objectName, IDictionary<string, string> tree)
    {
        while (true)
        {
            var objectNameFull = objectName.FullName;
            var parentObjectName = objectName.Parent;
            if (parentObjectName != null)
            {
                var parentObjectNameFull = parentObjectName.FullName;
                tree[objectNameFull] = parentObjectNameFull;
                if (tree.ContainsKey(parentObjectNameFull))
                {
                    break;
                }
                else
                {
                    objectName = parentObjectName;
                    continue;
                }
            }

            break;
        }
    }

    private static void AppendMapData(IEnumerable<string> keys, SnapshotMapData mapData, IDictionary<string, List<MapRow>> map)
    {
        foreach (var key in keys)
        {
            // An empty list is created for every key, even if no row is then added.
            if (!map.ContainsKey(key))
                map[key] = new List<MapRow>();

            if (mapData != null)
            {
                // Each row stores only the position, not the item's name.
                map[key].Add(new MapRow()
                {
                    Position = mapData.Position,
                });
            }
        }
    }

    /// <summary>
    /// Splits on the resource separator and drops empty parts. If nothing is left, LastOrDefault
    /// returns null, and that never matches a compared type.
    /// </summary>
    private string GetLastObjectClass(string objectClasses)
    {
        var objectClassNames = objectClasses.Split(new string[] { ResourceStrings.GetString(-1403143284) }, StringSplitOptions.RemoveEmptyEntries);
        return objectClassNames.LastOrDefault();
    }
}
