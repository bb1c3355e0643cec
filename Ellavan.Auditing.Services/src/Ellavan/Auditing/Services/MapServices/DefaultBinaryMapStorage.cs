using System.Collections.Generic;
using System.IO;
using Ellavan.Common.Services.IO;

namespace Ellavan.Auditing.Services.MapServices
{
    /// <summary>
    /// Missing from the tree; written from its callers. Keeps a key-to-positions index in the
    /// binary file "path.name", through MapIndexStorage. Each Write replaces the file with the
    /// whole index (MapCreator.Commit always writes all of it); a missing file reads as empty.
    /// </summary>
    public class DefaultBinaryMapStorage<TKey> : IObjectStorage<Dictionary<TKey, List<long>>>
    {
        private readonly string mapFilePath;
        private readonly BinarySerializer<MapIndex<TKey>> serializer = new BinarySerializer<MapIndex<TKey>>();

        public DefaultBinaryMapStorage(string path, string name)
        {
            mapFilePath = path + "." + name;
        }

        public void Write(Dictionary<TKey, List<long>> items)
        {
            FileHelper.CreateDirectoryIfNotExists(Path.GetDirectoryName(Path.GetFullPath(mapFilePath)));
            using (var stream = new FileStream(mapFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
            {
                new MapIndexStorage<TKey>(stream, serializer).Write(items);
            }
        }

        public Dictionary<TKey, List<long>> Read()
        {
            if (!File.Exists(mapFilePath))
                return new Dictionary<TKey, List<long>>();

            using (var stream = new FileStream(mapFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return new MapIndexStorage<TKey>(stream, serializer).Read();
            }
        }

        public void Dispose()
        {
        }
    }
}
