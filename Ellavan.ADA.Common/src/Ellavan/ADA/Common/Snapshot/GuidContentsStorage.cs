using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.ADA.Common.Snapshot
{
    /// <summary>
    /// Written from its callers (PropertyValueStorageFactory, SnapshotStorageCreator): the snapshot
    /// pass of the manager map. Each object line of the snapshot that names a manager is recorded
    /// under the manager's distinguished name; BuildObjectMap resolves those names to the managers'
    /// object GUIDs, so a manager's entry lists the positions of the objects it manages.
    /// </summary>
    public class GuidContentsStorage : IContentsStorage, ISnapshotMapDataStorage
    {
        private const string ManagerAttribute = "manager";
        private readonly IDictionary<string, List<MapRow>> _managedByManager = new Dictionary<string, List<MapRow>>(StringComparer.OrdinalIgnoreCase);

        public void Append(string contents, long position)
        {
            Append(SnapshotMapDataFactory.Create(contents, position), contents);
        }

        public void Append(SnapshotMapData data, string contents)
        {
            if (data == null)
                return;
            string manager = ADObject.GetObjectAttribute(contents, ManagerAttribute);
            if (string.IsNullOrEmpty(manager))
                return;
            List<MapRow> rows;
            if (!_managedByManager.TryGetValue(manager, out rows))
            {
                rows = new List<MapRow>();
                _managedByManager.Add(manager, rows);
            }
            rows.Add(new MapRow { Position = data.Position });
        }

        /// <summary>Managers whose name the storage does not know are left out.</summary>
        public IObjectPropertiesStorageMap<Guid> BuildObjectMap(IObjectPropertiesReadOnlyStorage<string> distinguishedNames)
        {
            var map = new ObjectPropertiesMap<Guid>();
            foreach (var entry in _managedByManager)
            {
                var properties = distinguishedNames.GetObjectProperties(entry.Key).FirstOrDefault();
                if (properties != null)
                    map.AddRows(properties.ObjectId, entry.Value);
            }
            return map;
        }

        public void Clear()
        {
            _managedByManager.Clear();
        }
    }
}
