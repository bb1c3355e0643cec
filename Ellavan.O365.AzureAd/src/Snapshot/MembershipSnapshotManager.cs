/*
 * Builds the file locations and writers for group membership snapshots, one data file and one
 * object-id map file per group type. Data files go in the snapshot directory and map files go in
 * the map directory, which is the snapshot directory unless another one is given. CreateWriter
 * creates both directories, sets up a map keyed by each membership's ObjectId and a JSON text
 * serializer, and returns a transactional writer that compresses its dump. GetAllIdMaps and
 * GetAllFilesPaths both walk the group types fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.Auditing.Services.MapServices;
using Ellavan.Common.Microsoft.Graph;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.AzureAd.Snapshot
{
    internal partial class MembershipSnapshotManager
    {
        private readonly string _directoryPath;
        /// <summary>
        /// Directory for the object-id map files; it falls back to _directoryPath when the
        /// constructor gets null.
        /// </summary>
        private readonly string _directoryPathToMap;
        /// <summary>
        /// Group types that GetAllIdMaps and GetAllFilesPaths walk, copied into a new list so later
        /// changes to the caller's sequence have no effect.
        /// </summary>
        private readonly IEnumerable<GroupType> _groupTypes;

        public MembershipSnapshotManager(string directory, string directoryToMap = null, IEnumerable<GroupType> groupTypes = null)
        {
            _directoryPath = directory;
            _directoryPathToMap = directoryToMap ?? _directoryPath;
            // A null argument means the default set, AzureAdMembershipCollector.CollectingGroups.
            this._groupTypes = groupTypes == null ? new List<GroupType>(AzureAdMembershipCollector.CollectingGroups) : new List<GroupType>(groupTypes);
        }

        public ITransactionalWriter<GroupMembership> CreateWriter(GroupType groupType)
        {
            // Both directories must exist before the map storage and the writer create files
            // inside them.
            if (!Directory.Exists(_directoryPath))
            {
                Directory.CreateDirectory(_directoryPath);
            }

            if (!Directory.Exists(_directoryPathToMap))
            {
                Directory.CreateDirectory(_directoryPathToMap);
            }

            var path = CreateFilePath(groupType);
            var pathToId = CreateIdMapFilePath(groupType);

            // Each written membership is indexed by its ObjectId in a map stored at pathToId.
            var objectIdMap = new MapCreator<Guid, GroupMembership>(x => x.ObjectId, SnapshotMapManger.GetMapStorage<Guid>(pathToId));

            var maps = new List<IMapCreator<GroupMembership>> { objectIdMap };

            var serializer = CreateSerializer();

            // The writer receives the dump path, the serializer, the maps and a compression step
            // that is called with a source file and a target file.
            return new MultiMapedDumpTransactionaWriter<GroupMembership>(path, serializer, maps, (file, toFile) => CompressedFile.Compress(file, toFile, true));
        }

        public IDictionary<GroupType, IFileDataMap<Guid, GroupMembership>> GetAllIdMaps()
        {
            GroupType key;
            var maps = new Dictionary<GroupType, IFileDataMap<Guid, GroupMembership>>();
            // Each group type adds one entry, and Dictionary.Add throws on a repeated key, so a
            // group type listed twice makes this method throw.
            foreach (var groupType in _groupTypes)
            {
                key = groupType;
                var objectIdMap = GetIdMap(key);
                maps.Add(key, objectIdMap);
            }

            return maps;
        }

        /// <summary>
        /// Paths are produced lazily and are not checked for existence.
        /// </summary>
        public IEnumerable<string> GetAllFilesPaths()
        {
            foreach (var groupType in _groupTypes)
            {
                yield return CreateFilePath(groupType);
            }
        }

        public string CreateFilePath(GroupType groupType)
        {
            return Path.Combine(_directoryPath, CreateFileName(groupType));
        }

        public string CreateIdMapFilePath(GroupType groupType)
        {
            return Path.Combine(_directoryPathToMap, CreateIdMapFileName(groupType));
        }

        private static string CreateFileName(GroupType groupType)
        {
            // The data file name is just the group type's text, with no extension.
            return $"{GetFileNameMap(groupType)}";
        }

        private static string CreateIdMapFileName(GroupType groupType)
        {
            // The map file name is the same text plus a dot and MapExtension, so the two names
            // never collide even when both files share one directory.
            return $"{GetFileNameMap(groupType)}.{SnapshotMapManger.MapExtension}";
        }

        private static string GetFileNameMap(GroupType groupType)
        {
            return $"{groupType}";
        }

        private static IObjectStorage<Dictionary<Key, List<long>>> CreateObjectIdMapFile<Key>(string directoryPath)
        {
            return new DefaultBinaryMapStorage<Key>(directoryPath, SnapshotMapManger.MapExtension);
        }

        private static ISerializer<GroupMembership> CreateSerializer()
        {
            return new TextSerializer<GroupMembership>(new JsonObjectTextConveter<GroupMembership>());
        }
    }
}
