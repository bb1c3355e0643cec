using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

namespace Ellavan.Auditing.Services.Database
{
    /// <summary>
    /// An append-only record file with indexes that store each record's byte offset. Updates
    /// overwrite a record where it sits.
    /// </summary>
    public class FileDatabase<T> : IEnumerable<T>,IDisposable
    {
        readonly ISerializer<T> _serializer;
        
        FileStream _stream;
        /// <summary>
        /// Opened lazily with shared read and write, and positioned at the end, so that an append
        /// lands after the existing records.
        /// </summary>
        FileStream Stream
        {
            get
            {
                if(_stream==null)
                {                    
                    _stream = new FileStream(_filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                    _stream.Position = _stream.Length;
                }
                return _stream;
            }
        }

        readonly string _filePath;

        readonly DatabaseSchema<T> _schema;

        public DatabaseSchema<T> Schema
        {
            get { return _schema; }
        }


        public FileDatabase(string path, ISerializer<T> serializer)
        {
            _filePath = path;
            _serializer = serializer;
            _schema = new IndexedDatabaseSchema<T>(path, serializer);
        }




        /// <summary>
        /// The offset is taken before serializing, so the indexes point at the start of the record.
        /// Only indexes of type FileIndexMap&lt;string,T&gt; receive the entry.
        /// </summary>
        public void Append(T item)
        {
            var position = Stream.Position;
            _serializer.Serialize(Stream, item);

            foreach(var index in Schema.GetIndexes())
            {
                var indexMap = index as FileIndexMap<string,T>;
                if (indexMap == null)
                    continue;
                indexMap.AddEntry(item, position);
            }
            // The indexes read records back through their own reader, so the record must be on
            // disk before a lookup.
            Stream.Flush();
        }




        /// <summary>
        /// Only the first record that matches indexKeyValue is changed. It is rewritten at its
        /// original offset, so an update whose new serialized form differs in length from the old
        /// one is refused with an InvalidOperationException: a longer one would overwrite the next
        /// record, a shorter one would leave the old tail as a broken record for sequential reads.
        /// </summary>
        public void Update<ValueType>(string indexName, string indexKeyValue, ValueType value,
                Action<T, ValueType> valueSetter, string valueIndexName = null)
        {
            var index = Schema.GetIndex(indexName) as FileIndexMap<string,T>;
            if (index != null)
            {
                IEnumerable<PositionValueContainer<T>> itemsWrappers;
                if (index.TryGetPositions(indexKeyValue, out itemsWrappers)) 
                {
                    var wrapper = itemsWrappers.First();
                    var oldBytes = new MemoryStream();
                    _serializer.Serialize(oldBytes, wrapper.Value);
                    valueSetter(wrapper.Value, value);
                    var newBytes = new MemoryStream();
                    _serializer.Serialize(newBytes, wrapper.Value);
                    if (newBytes.Length != oldBytes.Length)
                        throw new InvalidOperationException("The updated record differs in length from the stored record.");
                    var currentPosition = Stream.Position;
                    Stream.Position = wrapper.Position;
                    _serializer.Serialize(Stream, wrapper.Value);
                    // The position is restored to the end, so later appends do not land inside
                    // existing data.
                    Stream.Position = currentPosition;
                    Stream.Flush();

                    // The record moves in the value index from its old key to its new key.
                    if (valueIndexName != null)
                    {
                        var valueIndex = Schema.GetIndex(valueIndexName) as FileIndexMap<string,T>;
                        oldBytes.Position = 0;
                        valueIndex?.RemoveEntry(_serializer.Deserialize(oldBytes), wrapper.Position);
                        valueIndex?.AddEntry(wrapper.Value, wrapper.Position);
                    }
                }
            }
        }


        public IEnumerator<T> GetEnumerator()
        {
            // Reads through a separate reader opened on the same file path, which the
            // FileShare.ReadWrite setting allows.
            return new CollectionReaderEnumerable<T>(new SerializablePositionalCollectionReader<T>(Stream.Name, _serializer)).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            if(_stream!=null)
            {
                _stream.Dispose();
            }

            Schema?.Dispose();
        }
    }
}
