using System;
using System.IO;
using System.Text;

namespace Ellavan.Common.Services.IO
{
    /// <summary>
    /// Reads text lines from a seekable stream and knows the byte offset of the next line:
    /// Position read before ReadLine can be set again later to read that line once more.
    /// A byte order mark at the start of the stream is skipped.
    /// </summary>
    public class PositionableStreamReader : IDisposable
    {
        private const int BufferSize = 4096;

        private readonly Stream m_stream;
        private readonly byte[] m_buffer = new byte[BufferSize];
        private Encoding m_encoding;
        private readonly bool m_detectEncoding;
        private long m_bufferStart;
        private int m_bufferLength;
        private int m_bufferIndex;

        public PositionableStreamReader(Stream stream, bool detectEncodingFromByteOrderMarks)
            : this(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks)
        {
        }

        public PositionableStreamReader(Stream stream, Encoding encoding, bool detectEncodingFromByteOrderMarks)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            m_stream = stream;
            m_encoding = encoding ?? Encoding.UTF8;
            m_detectEncoding = detectEncodingFromByteOrderMarks;
            Position = stream.Position;
        }

        public Stream BaseStream
        {
            get { return m_stream; }
        }

        public Encoding CurrentEncoding
        {
            get { return m_encoding; }
        }

        /// <summary>
        /// Byte offset of the next character to read.
        /// </summary>
        public long Position
        {
            get { return m_bufferStart + m_bufferIndex; }
            set
            {
                m_bufferStart = value;
                m_bufferIndex = 0;
                m_bufferLength = 0;
                if (value == 0)
                    SkipPreamble();
            }
        }

        public bool EndOfStream
        {
            get { return !FillBuffer(); }
        }

        /// <summary>
        /// Reads up to "\n", "\r\n" or "\r" and returns the line without it; null at the end of the
        /// stream.
        /// </summary>
        public virtual string ReadLine()
        {
            if (!FillBuffer())
                return null;

            int unit = m_encoding.GetByteCount("\n");
            var bytes = new MemoryStream();
            var one = new byte[unit];
            int read;
            while ((read = ReadUnit(one)) > 0)
            {
                char c = read < unit ? '\0' : unit == 1 ? (char)one[0] : m_encoding.GetString(one, 0, unit)[0];
                if (c == '\n')
                    break;
                if (c == '\r')
                {
                    long afterCr = Position;
                    if (ReadUnit(one) < unit || (unit == 1 ? (char)one[0] : m_encoding.GetString(one, 0, unit)[0]) != '\n')
                        Position = afterCr;
                    break;
                }
                bytes.Write(one, 0, read);
            }
            return m_encoding.GetString(bytes.GetBuffer(), 0, (int)bytes.Length);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                m_stream.Dispose();
        }

        // Reads one code unit (one to four bytes); fewer only at the end of the stream.
        private int ReadUnit(byte[] unitBytes)
        {
            int i = 0;
            while (i < unitBytes.Length && FillBuffer())
                unitBytes[i++] = m_buffer[m_bufferIndex++];
            return i;
        }

        private bool FillBuffer()
        {
            if (m_bufferIndex < m_bufferLength)
                return true;
            m_bufferStart += m_bufferIndex;
            m_bufferIndex = 0;
            m_stream.Position = m_bufferStart;
            m_bufferLength = m_stream.Read(m_buffer, 0, m_buffer.Length);
            return m_bufferLength > 0;
        }

        private void SkipPreamble()
        {
            if (m_detectEncoding)
                DetectEncoding();
            byte[] preamble = m_encoding.GetPreamble();
            if (preamble.Length == 0 || !FillBuffer() || m_bufferLength < preamble.Length)
                return;
            for (int i = 0; i < preamble.Length; i++)
            {
                if (m_buffer[i] != preamble[i])
                    return;
            }
            m_bufferIndex = preamble.Length;
        }

        private void DetectEncoding()
        {
            if (!FillBuffer() || m_bufferLength < 2)
                return;
            if (m_bufferLength >= 4 && m_buffer[0] == 0xFF && m_buffer[1] == 0xFE && m_buffer[2] == 0 && m_buffer[3] == 0)
                m_encoding = new UTF32Encoding(false, true);
            else if (m_buffer[0] == 0xFF && m_buffer[1] == 0xFE)
                m_encoding = new UnicodeEncoding(false, true);
            else if (m_buffer[0] == 0xFE && m_buffer[1] == 0xFF)
                m_encoding = new UnicodeEncoding(true, true);
            else if (m_bufferLength >= 3 && m_buffer[0] == 0xEF && m_buffer[1] == 0xBB && m_buffer[2] == 0xBF)
                m_encoding = new UTF8Encoding(true);
        }
    }
}
