/*
 * Builds an index from keys to where matching items sit across several positional readers, then
 * re-reads those items on demand instead of holding them in memory. The index is built lazily on
 * first use by GetDataMap or AllItemsCount: each reader is read to its end, the reader's Position
 * is noted before each item, and items are grouped by the key selector. Lookups seek the stored
 * reader back to the stored position and call ReadItem, so they move the readers' shared position.
 * Dispose releases nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Ellavan.Common.Services.IO;

namespace Ellavan.Common.Services
{
    public class MultiSourceDataMap<TKey, TValue> : IDataMap<TKey, TValue>, IDisposable
    {
        readonly List<IPositionalCollectionReader<TValue>> _collectionReaders = new List<IPositionalCollectionReader<TValue>>();
        readonly Func<TValue, TKey> _keySelector;

        /// <summary>
        /// Null until first use; the key's list holds positions in the order they were read, first
        /// reader first.
        /// </summary>
        Dictionary<TKey, List<PositionReaderInfo<TValue>>> _dataMap;
        int _allItemsCount;

        public MultiSourceDataMap(IEnumerable<IPositionalCollectionReader<TValue>> dataReaders, Func<TValue, TKey> keySelector)
        {
            _collectionReaders.AddRange(dataReaders);
            _keySelector = keySelector;
        }

        Dictionary<TKey, List<PositionReaderInfo<TValue>>> GetDataMap()
        {
            if( _dataMap == null )
                CreateDataMap();

            return _dataMap;
        }

        public int AllItemsCount
        {
            get
            {
                if (_dataMap == null)
                    CreateDataMap();

                return _allItemsCount;
            }
        }

        private void CreateDataMap()
        {
            _dataMap = new Dictionary<TKey, List<PositionReaderInfo<TValue>>>();
            _allItemsCount = 0;
            // A failure in one reader ends only that reader's loop; items it indexed before the
            // failure stay, and later readers are still read.
            foreach (var reader in _collectionReaders)
            {
                var dataEnumerator = reader.ReadToEnd().GetEnumerator();

                while(true)
                { 
                    try
                    {
                        // Taken before MoveNext so it points at the item about to be read, which
                        // is where ReadItem must later start.
                        var pos = reader.Position;

                        if (!dataEnumerator.MoveNext())
                            break;

                        // Counted before the key is taken, so an item whose key selector throws,
                        // or whose key is null and makes the dictionary throw, is still counted
                        // but not indexed.
                        _allItemsCount++;

                        var item = dataEnumerator.Current;
                        var positionInfo = new PositionReaderInfo<TValue>
                        {
                            Position = pos,
                            PositionalCollectionReader = reader,
                        };

                        var key = _keySelector(item);
                        List<PositionReaderInfo<TValue>> existingItem;
                        // Items sharing a key are appended rather than replaced, so ItemsCount can
                        // exceed one.
                        if (_dataMap.TryGetValue(key, out existingItem))
                        {
                            existingItem.Add(positionInfo);
                        }
                        else
                        {
                            existingItem = new List<PositionReaderInfo<TValue>>();
                            existingItem.Add(positionInfo);
                            _dataMap.Add(key, existingItem);
                        }
                    }
                    catch(Exception ex)
                    {
                        Trace.TraceError("Error while creating Data Map... {0}", ex);
                        break;
                    }
                }
            }
        }

        public bool TryGetData(TKey key, out IEnumerable<TValue> value)
        {
            List<PositionReaderInfo<TValue>> existingItem;
            // Builds the map on first call if needed; an unknown key gives null and false.
            if (GetDataMap().TryGetValue(key, out existingItem))
            {
                var result = new List<TValue>();
                foreach (var positionReader in existingItem)
                {
                    // Each stored position is sought before reading, so results come back in index
                    // order: reader order, then read order within a reader.
                    positionReader.PositionalCollectionReader.Position = positionReader.Position;
                    var readItem = positionReader.PositionalCollectionReader.ReadItem();
                    result.Add(readItem);
                }
                value = result;
                return true;
            }
            else
            {
                value = null;
                return false;
            }
        }

        public int ItemsCount(TKey key)
        {
            List<PositionReaderInfo<TValue>> existingItem;
            // Unknown keys give 0 rather than failing, and this call also builds the map if
            // needed.
            return GetDataMap().TryGetValue(key, out existingItem) ? existingItem.Count : 0;
        }

        public bool TryGetFirst(TKey key, out TValue value)
        {
            List<PositionReaderInfo<TValue>> existingItem;
            if (!GetDataMap().TryGetValue(key, out existingItem) || !existingItem.Any())
            {
                value = default(TValue);
                return false;
            }

            // Seeks only the first recorded occurrence, so duplicates later in the same or another
            // reader are ignored.
            existingItem[0].PositionalCollectionReader.Position = existingItem[0].Position;
            value = existingItem[0].PositionalCollectionReader.ReadItem();
            return true;
        }

        public void Dispose()
        {
        }
    }
}
