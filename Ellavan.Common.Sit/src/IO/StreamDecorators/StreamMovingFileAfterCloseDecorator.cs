using System;
using System.IO;

namespace Ellavan.Common.Sit.IO.StreamDecorators
{
    // Lost from the decompiled tree; written from its caller (ReliableFileStreamCreator).
    /// <summary>
    /// Passes every call to the wrapped stream; on close it closes that stream and moves the
    /// temporary file onto the target, replacing a target that exists.
    /// </summary>
    public class StreamMovingFileAfterCloseDecorator : Stream
    {
        private readonly Stream target;
        private readonly IFile file;
        private readonly string sourceFile;
        private readonly string targetFile;
        private bool isClosed;

        public StreamMovingFileAfterCloseDecorator(Stream target, IFile file, string sourceFile, string targetFile)
        {
            this.target = target ?? throw new ArgumentNullException(nameof(target));
            this.file = file ?? throw new ArgumentNullException(nameof(file));
            this.sourceFile = Throw.IfNullOrEmptyElseReturn(sourceFile, nameof(sourceFile));
            this.targetFile = Throw.IfNullOrEmptyElseReturn(targetFile, nameof(targetFile));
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

        public override int Read(byte[] buffer, int offset, int count) => target.Read(buffer, offset, count);

        public override long Seek(long offset, SeekOrigin origin) => target.Seek(offset, origin);

        public override void SetLength(long value) => target.SetLength(value);

        public override void Write(byte[] buffer, int offset, int count) => target.Write(buffer, offset, count);

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && !isClosed)
                {
                    isClosed = true;
                    target.Dispose();

                    // The target is deleted only once the new contents are complete on disk; a
                    // failure between delete and move leaves the temporary file, which
                    // ReliableFileStreamCreator.OpenRead promotes.
                    if (file.Exists(targetFile))
                        file.Delete(targetFile);
                    file.Move(sourceFile, targetFile);
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
