/*
 * Serves keyed lookups over several serialized files by opening a positional reader for each file
 * and combining the readers in a MultiSourceDataMap. Nothing is opened until the first query,
 * which builds the readers and the map once; later queries reuse them.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Services.IO;

namespace Ellavan.Common.Services
{
    public class MultiFileDataMap<TKey, TValue> : IDataMap<TKey, TValue>
    {
        readonly ISerializer<TValue> _serializer;
        readonly List<string> _files;
        readonly Func<TValue, TKey> _keySelector;

        List<IPositionalCollectionReader<TValue>> _readers;
        MultiSourceDataMap<TKey, TValue> _map;


        public MultiFileDataMap(IEnumerable<string> files, ISerializer<TValue> serializer, Func<TValue, TKey> keySelector)
        {
            _files = new List<string>();
            // The file list is copied, so later changes to the caller's sequence do not affect
            // which files are read.
            _files.AddRange(files);
            _serializer = serializer;
            _keySelector = keySelector;
        }

        MultiSourceDataMap<TKey, TValue> initializeOnDemand()
        {
            if (_map == null)
                initialize();

            return _map;
        }

        void initialize()
        {
            if (_map != null)
                return;

            _readers = new List<IPositionalCollectionReader<TValue>>();

            foreach (var file in _files)
            {
                // All readers share the one serializer instance passed to the constructor.
                _readers.Add(new SerializablePositionalCollectionReader<TValue>(file, _serializer));
            }

            _map = new MultiSourceDataMap<TKey, TValue>(_readers, _keySelector);
        }

        public bool TryGetData(TKey key, out IEnumerable<TValue> value)
        {
            return initializeOnDemand().TryGetData(key, out value);
        }

        public bool TryGetFirst(TKey key, out TValue value)
        {
            return initializeOnDemand().TryGetFirst(key, out value);
        }

        public int ItemsCount(TKey key)
        {
            return initializeOnDemand().ItemsCount(key);
        }

        public int AllItemsCount
        {
            get { return initializeOnDemand().AllItemsCount; }
        }

        public void Dispose()
        {
            // A map that was never queried has no readers, so there is nothing to release.
            if (_readers == null)
                return;
                
            foreach (var reader in _readers)
            {
                // Readers are disposed before the map built over them.
                reader.Dispose();
            }
            
            _map?.Dispose();
        }
    }
}
