using System;
using System.IO;
using System.Text;
using Ellavan.Common.Sit.Tracer;

namespace Ellavan.Common.Sit.IO.Decorators
{
    // Written for the content logging decorators of this folder.
    /// <summary>
    /// Passes every call to the wrapped stream and keeps a copy of the bytes read or written; when
    /// the stream is closed the copy is traced at debug level as UTF-8 text.
    /// </summary>
    internal class ContentLoggingStream : Stream
    {
        private readonly Stream target;
        private readonly string path;
        private readonly ITracer tracer;
        private readonly MemoryStream content = new MemoryStream();
        private bool closed;

        public ContentLoggingStream(Stream target, string path, ITracer tracer)
        {
            this.target = target;
            this.path = path;
            this.tracer = tracer;
        }

        public override bool CanRead => target.CanRead;

        public override bool CanSeek => target.CanSeek;

        public override bool CanWrite => target.CanWrite;

        public override long Length => target.Length;

        public override long Position
        {
            get => target.Position;
            set => target.Position = value;
        }

        public override void Flush() => target.Flush();

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = target.Read(buffer, offset, count);
            content.Write(buffer, offset, read);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            target.Write(buffer, offset, count);
            content.Write(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin) => target.Seek(offset, origin);

        public override void SetLength(long value) => target.SetLength(value);

        protected override void Dispose(bool disposing)
        {
            if (disposing && !closed)
            {
                closed = true;
                target.Dispose();
                tracer.Debug(string.Format("Content of {0}:{1}{2}", path, Environment.NewLine, Encoding.UTF8.GetString(content.ToArray())));
                content.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
