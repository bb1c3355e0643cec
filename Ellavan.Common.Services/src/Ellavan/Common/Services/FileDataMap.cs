/*
 * Maps each key to one or more byte positions in a data file and reads values from those positions
 * on demand, so only the index is held in memory. A serializer-backed reader is created on the
 * first lookup and shared by every read. Reads are serialized by a lock, because each read first
 * moves the reader's position. A key lookup reads every stored position and drops null results.
 * The value-returning forms then pass the values through the collection handler, which may filter
 * them, and enumerating the map does this for every key in turn. Dispose releases the reader if
 * one was opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using Ellavan.Common.Services.IO;

namespace Ellavan.Common.Services
{
    public class FileDataMap<TKey, TValue>
    : IFileDataMap<TKey, TValue>
    {
        #region Fields

        private readonly string dataMapFilePath;
        /// <summary>
        /// A key can have several positions; the lists stored here are the same list objects passed
        /// to SetMap, not copies.
        /// </summary>
        private readonly Dictionary<TKey, List<long>> itemKeysToPosition = new Dictionary<TKey, List<long>>();
        private readonly ISerializer<TValue> dataSerializer;
        private readonly ICollectionHandler<TValue> collectionHandler;
        private IPositionalCollectionReader<TValue> fileReader;
        private readonly string dataMapFileName;
        /// <summary>
        /// -1 means the total has not been computed yet; see AllItemsCount.
        /// </summary>
        private int FAllItemsCount = -1;

        #endregion

        #region Constructors

        /// <summary>
        /// The map is copied in through SetMap, which throws when dictionaryMap is null; the data
        /// file is not opened until the first lookup.
        /// </summary>
        public FileDataMap(Dictionary<TKey, List<long>> dictionaryMap, string itemsFilePath, ISerializer<TValue> itemsSerializer
            , ICollectionHandler<TValue> сollectionHandler)
        {
            this.SetMap(dictionaryMap);
            this.dataMapFilePath = itemsFilePath;
            this.dataSerializer = itemsSerializer;
            dataMapFileName = Path.GetFileName(itemsFilePath);
            collectionHandler = сollectionHandler;
        }

        #endregion

        #region IFileDataMap<TKey,T> implementation

        #region Private methods

        public void SetMap(IDictionary<TKey, List<long>> map)
        {
            if (map == null)
                throw new ArgumentNullException("map cannot be null");

            // Replaces the whole index rather than merging into it, so keys missing from map are
            // dropped.
            itemKeysToPosition.Clear();
            foreach (var pair in map)
                this.itemKeysToPosition.Add(pair.Key, pair.Value);
        }

        private void InitFileReader()
        {
            // Because the reader is created lazily, any path that reads a position must call this
            // first.
            if (fileReader == null)
                this.fileReader = new SerializablePositionalCollectionReader<TValue>(this.dataMapFilePath, dataSerializer);
        }

        private string FileName
        {
            get
            {
                return this.dataMapFileName;
            }
        }

        #endregion

        public bool TryGetData(TKey key, out IEnumerable<TValue> values)
        {
            IEnumerable<PositionValueContainer<TValue>> list;
            // True here means at least one stored value was read, not that the result of
            // collectionHandler.Handle is non-empty.
            if (TryGetData(key, out list))
            {
                IEnumerable<TValue> res = list.Select(i => i.Value);
                if (TraceHelper.TraceLevel >= RichTraceLevel.Verbose)
                    System.Diagnostics.Trace.TraceInformation("tryget items count={0}", res.Count());

                values = collectionHandler.Handle(res);
                if (TraceHelper.TraceLevel >= RichTraceLevel.Verbose)
                {
                    System.Diagnostics.Trace.TraceInformation("values after filtering:");
                    foreach (var v in values)
                        System.Diagnostics.Trace.TraceInformation(v.ToString());
                }
                return true;
            }
            values = null;
            TraceHelper.TraceVerbose("TryGetData failed key {0}", key.ToString());
            return false;
        }

        public bool TryGetData(TKey key, out IEnumerable<PositionValueContainer<TValue>> positionContainers)
        {
            InitFileReader();
            TraceHelper.TraceVerbose("TryGetData FileName {0} key {1}", this.FileName, key.ToString());
            List<PositionValueContainer<TValue>> res;
            TValue value;
            List<long> positions;
            if (itemKeysToPosition.TryGetValue(key, out positions))
            {
                TraceHelper.TraceVerbose("items found in the map");
                res = new List<PositionValueContainer<TValue>>();

                // Positions whose read yields null are skipped, and if every one is skipped or the
                // key is unknown the method returns false with null output; for example, positions
                // [0, 128] where the read at 128 gives null return a single container for position
                // 0.
                foreach (var p in positions)
                {
                    value = ReadValueAtPosition(p);
                    if (value != null)
                    {
                        res.Add(new PositionValueContainer<TValue>(value, p));
                    }
                }

                if (res.Any())
                {
                    positionContainers = res;
                    return true;
                }
            }

            positionContainers = null;
            return false;
        }

        public bool TryGetFirst(TKey key, out TValue value)
        {
            IEnumerable<TValue> list;
            if (TryGetData(key, out list))
            {
                // The collection handler may have filtered every value out.
                foreach (var item in list)
                {
                    value = item;
                    return true;
                }
            }
            value = default(TValue);
            return false;
        }

        public int ItemsCount(TKey key)
        {
            // Counts stored positions without reading the file, so entries whose read would yield
            // null, or that the handler would filter out, are still counted.
            TraceHelper.TraceVerbose("TryGetData FileName {0} key {1}", this.FileName, key.ToString());
            List<long> positions;
            itemKeysToPosition.TryGetValue(key, out positions);
            if (positions != null)
            {
                TraceHelper.TraceVerbose("items found in the map {0}", positions.Count);
                return positions.Count;
            }
            return 0;
        }

        public int AllItemsCount { 
            get
            {
                // Summed once over all position lists and then cached; for example, keys with 2
                // and 3 positions give 5.
                if (FAllItemsCount == -1)
                    FAllItemsCount = itemKeysToPosition.Values.Sum(x => x.Count);
                return FAllItemsCount;
            }
        }
        #region Misc

        public void Dispose()
        {
            if (fileReader != null)
                fileReader.Dispose();
        }

        private IEnumerable<TValue> InternalRawData
        {
            get
            {
                // Lazy iterator: each key's values are read from the file only when enumeration
                // reaches that key, in dictionary key order.
                foreach (var key in itemKeysToPosition.Keys)
                {
                    IEnumerable<TValue> keyValues;
                    if (TryGetData(key, out keyValues))
                    {
                        foreach (var val in keyValues)
                            yield return val;
                    }
                }
            }
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            return InternalRawData.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
        #endregion

        #region Private

        private TValue ReadValueAtPosition(long position)
        {
            // Setting the shared reader's position and reading must happen as one step, or two
            // threads could interleave and each read from the other's position.
            lock (this)
            {
                fileReader.Position = position;
                return this.fileReader.ReadItem();
            }
        } 

        #endregion

    }
}
