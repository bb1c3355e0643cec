using System.Collections.Generic;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

namespace Ellavan.Auditing.Services.MapServices
{
    /// <summary>
    /// Missing from the tree; written from its callers (102's snapshot and Teams maps). Opens a
    /// dump through the index that a MapCreator stored for it: the stored key-to-positions map is
    /// read back and wrapped in a FileDataMap over the dump file.
    /// </summary>
    public class DumpMapProvider<TKey, TValue>
    {
        private readonly string dumpPath;
        private readonly ISerializer<TValue> serializer;
        private readonly IObjectReader<Dictionary<TKey, List<long>>> mapReader;

        public DumpMapProvider(string dumpPath, ISerializer<TValue> serializer, IObjectReader<Dictionary<TKey, List<long>>> mapReader)
        {
            this.dumpPath = dumpPath;
            this.serializer = serializer;
            this.mapReader = mapReader;
        }

        /// <summary>The dump's map as 014's AdSummaryDumpsMapFactory reads it: the file-position map.</summary>
        public IDataMap<TKey, TValue> GetDataMap()
        {
            return GetFilePositionDataMap();
        }

        public IFileDataMap<TKey, TValue> GetFilePositionDataMap()
        {
            return GetFilePositionDataMap(new CollectionHandlerStub<TValue>());
        }

        /// <summary>
        /// A missing or unreadable index fails here, in the reader, before the dump is opened.
        /// </summary>
        public IFileDataMap<TKey, TValue> GetFilePositionDataMap(ICollectionHandler<TValue> collectionHandler)
        {
            var map = mapReader.Read();
            return new FileDataMap<TKey, TValue>(map, dumpPath, serializer, collectionHandler);
        }
    }
}
