using System;
using System.Collections.Generic;
using System.IO;

namespace Ellavan.Common.Services.IO
{
    /// <summary>
    /// Reads items that the serializer wrote one after another into a file or stream.
    /// Position is the byte offset of the next item. A stream handed in stays open on Dispose;
    /// a file opened by name is closed. At the end of the storage ReadItem gives default(T).
    /// </summary>
    public class SerializablePositionalCollectionReader<T> : IPositionalCollectionReader<T>
    {
        private readonly Stream m_stream;
        private readonly ISerializer<T> m_serializer;
        private readonly bool m_ownsStream;
        private readonly long m_start;

        public SerializablePositionalCollectionReader(string fileName, ISerializer<T> serializer)
            : this(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete), serializer, true)
        {
        }

        public SerializablePositionalCollectionReader(Stream stream, ISerializer<T> serializer)
            : this(stream, serializer, false)
        {
        }

        private SerializablePositionalCollectionReader(Stream stream, ISerializer<T> serializer, bool ownsStream)
        {
            m_stream = stream;
            m_serializer = serializer;
            m_ownsStream = ownsStream;
            m_start = stream.Position;
        }

        public long Position
        {
            get { return m_stream.Position; }
            set { m_stream.Position = value; }
        }

        public bool EndOfStorage
        {
            get { return m_stream.Position >= m_stream.Length; }
        }

        public T ReadItem()
        {
            return EndOfStorage ? default(T) : m_serializer.Deserialize(m_stream);
        }

        public IEnumerable<T> ReadToEnd()
        {
            var items = new List<T>();
            while (!EndOfStorage)
                items.Add(ReadItem());
            return items;
        }

        public void Reset()
        {
            m_stream.Position = m_start;
        }

        public void Dispose()
        {
            if (m_ownsStream)
                m_stream.Dispose();
        }
    }
}
