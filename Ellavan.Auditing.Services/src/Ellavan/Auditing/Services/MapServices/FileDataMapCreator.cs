/*
 * Extends the base map creator to hand out a FileDataMap that reads items from the data file
 * through the key-to-positions dictionary. Append and GetCurrentDataMap share one lock. Append
 * marks the map as stale, and the next GetCurrentDataMap pushes the dictionary into the existing
 * map with SetMap rather than building a new one. The first call to GetCurrentDataMap creates the
 * map, and later calls return that same instance.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

namespace Ellavan.Auditing.Services.MapServices
{
    public class FileDataMapCreator<TKey, TValue> : MapCreator<TKey, TValue>, IFileDataMapCreator<TKey, TValue>
    {
        private readonly string dataFilePath;
        private readonly ISerializer<TValue> itemsSerializer;
        private FileDataMap<TKey, TValue> map = null;        
        /// <summary>
        /// Set by Append and cleared once the existing map has been refreshed, so SetMap runs only
        /// when something was appended since the last refresh.
        /// </summary>
        private volatile bool isToUpdateMap = false;        
        private readonly object syncObject = new object();

        public FileDataMapCreator(Func<TValue, TKey> keySelector, IObjectWriter<Dictionary<TKey, List<long>>> mapWriter, string itemsFilePath, ISerializer<TValue> itemsSerializer)
            : base(keySelector, mapWriter)
        {
            this.dataFilePath = itemsFilePath;
            this.itemsSerializer = itemsSerializer;
        }

        public FileDataMapCreator(Func<TValue, TKey> keySelector, IObjectWriter<Dictionary<TKey, List<long>>> writer, IObjectReader<Dictionary<TKey,List<long>>> reader, string itemsFilePath, ISerializer<TValue> itemsSerializer)
            : base(keySelector, writer, reader)
        {
            this.dataFilePath = itemsFilePath;
            this.itemsSerializer = itemsSerializer;
        }

        public override void Append(TValue item, long streamPosition)
        {
            lock (syncObject)
            {
                base.Append(item, streamPosition);
                this.isToUpdateMap = true;
            }
        }

        public IFileDataMap<TKey, TValue> GetCurrentDataMap()
        {
            lock (syncObject)
            {
                if (map == null)
                {
                    // On the first call the map is built from the current dictionary, so no
                    // refresh is needed and the stale flag is left as it is.
                    map = new FileDataMap<TKey, TValue>(base.DictionaryMap, dataFilePath, itemsSerializer, new CollectionHandlerStub<TValue>());
                }
                else if (isToUpdateMap)
                {
                    map.SetMap(base.DictionaryMap);
                    isToUpdateMap = false;
                }
            }
            // The shared instance is returned outside the lock, so every caller holds the same
            // object, and later refreshes go through SetMap on it.
            return map;
        }
    }
}
