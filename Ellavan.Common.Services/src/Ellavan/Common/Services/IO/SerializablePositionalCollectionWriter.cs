using System.IO;

namespace Ellavan.Common.Services.IO
{
    /// <summary>
    /// Appends items one after another with the serializer, in the form that
    /// SerializablePositionalCollectionReader reads. Position is the byte offset where the next
    /// item goes. A stream handed in stays open on Dispose; a file opened by name is closed.
    /// </summary>
    public class SerializablePositionalCollectionWriter<T> : IPositionalCollectionWriter<T>
    {
        private readonly Stream m_stream;
        private readonly ISerializer<T> m_serializer;
        private readonly bool m_ownsStream;

        /// <summary>
        /// Opens or creates the file and writes after its end.
        /// </summary>
        public SerializablePositionalCollectionWriter(string fileName, ISerializer<T> serializer)
            : this(new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read), serializer, true)
        {
            m_stream.Position = m_stream.Length;
        }

        public SerializablePositionalCollectionWriter(Stream stream, ISerializer<T> serializer)
            : this(stream, serializer, false)
        {
        }

        private SerializablePositionalCollectionWriter(Stream stream, ISerializer<T> serializer, bool ownsStream)
        {
            m_stream = stream;
            m_serializer = serializer;
            m_ownsStream = ownsStream;
        }

        public long Position
        {
            get { return m_stream.Position; }
            set { m_stream.Position = value; }
        }

        public void WriteItem(T item)
        {
            m_serializer.Serialize(m_stream, item);
        }

        public void Dispose()
        {
            m_stream.Flush();
            if (m_ownsStream)
                m_stream.Dispose();
        }
    }
}
