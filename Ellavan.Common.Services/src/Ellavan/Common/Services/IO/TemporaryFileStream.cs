using System.IO;

namespace Ellavan.Common.Services.IO
{
    /// <summary>
    /// Appends to a file and keeps what it wrote only if Undo is not called: Undo cuts the file
    /// back to the length it had when this stream opened it (and deletes a file this stream
    /// created). Dispose keeps the data.
    /// </summary>
    public class TemporaryFileStream : Stream
    {
        private readonly string m_fileName;
        private readonly bool m_created;
        private readonly long m_originalLength;
        private FileStream m_stream;

        public TemporaryFileStream(string fileName)
        {
            m_fileName = fileName;
            m_created = !File.Exists(fileName);
            m_stream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
            m_originalLength = m_stream.Length;
            m_stream.Position = m_originalLength;
        }

        public override bool CanRead => m_stream != null && m_stream.CanRead;
        public override bool CanSeek => m_stream != null && m_stream.CanSeek;
        public override bool CanWrite => m_stream != null && m_stream.CanWrite;
        public override long Length => m_stream.Length;

        public override long Position
        {
            get { return m_stream.Position; }
            set { m_stream.Position = value; }
        }

        /// <summary>
        /// Drops everything written through this stream and closes it.
        /// </summary>
        public void Undo()
        {
            if (m_stream == null)
                return;
            m_stream.SetLength(m_originalLength);
            m_stream.Dispose();
            m_stream = null;
            if (m_created)
                File.Delete(m_fileName);
        }

        public override void Flush() => m_stream?.Flush();
        public override int Read(byte[] buffer, int offset, int count) => m_stream.Read(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => m_stream.Seek(offset, origin);
        public override void SetLength(long value) => m_stream.SetLength(value);
        public override void Write(byte[] buffer, int offset, int count) => m_stream.Write(buffer, offset, count);

        protected override void Dispose(bool disposing)
        {
            if (disposing && m_stream != null)
            {
                m_stream.Dispose();
                m_stream = null;
            }
            base.Dispose(disposing);
        }
    }
}
