using System.IO;

namespace Ellavan.Common.Services.IO
{
    /// <summary>
    /// Passes every call to the wrapped stream except closing: a reader or writer built over it can
    /// be disposed while the stream stays open for its owner.
    /// </summary>
    public class NonDisposableStreamWrapper : Stream
    {
        private readonly Stream m_stream;

        public NonDisposableStreamWrapper(Stream stream)
        {
            m_stream = stream;
        }

        public override bool CanRead => m_stream.CanRead;
        public override bool CanSeek => m_stream.CanSeek;
        public override bool CanWrite => m_stream.CanWrite;
        public override long Length => m_stream.Length;

        public override long Position
        {
            get { return m_stream.Position; }
            set { m_stream.Position = value; }
        }

        public override void Flush() => m_stream.Flush();
        public override int Read(byte[] buffer, int offset, int count) => m_stream.Read(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => m_stream.Seek(offset, origin);
        public override void SetLength(long value) => m_stream.SetLength(value);
        public override void Write(byte[] buffer, int offset, int count) => m_stream.Write(buffer, offset, count);

        protected override void Dispose(bool disposing)
        {
            // Buffered data still reaches the wrapped stream; the stream itself is left open.
            if (disposing)
                m_stream.Flush();
        }
    }
}
