// Written from their callers (147's and 126's snapshot readers, writers and factories): the
// product's snapshot helpers of Ellavan.Spa.Common that stand nowhere in the tree: the version
// record's CSV form, the stream that reports its failures through the caller's exception, and the
// exception of a snapshot written in another format version.
using System;
using System.IO;

namespace Ellavan.Spa.Common
{
    /// <summary>The snapshot's version record: one line, the version's own text ("1.0.0.0").</summary>
    public static class CsvConverter
    {
        public static string ToCsv(Version version)
        {
            return version.ToString();
        }

        public static Version ToVersion(string value)
        {
            return Version.Parse(value);
        }
    }

    /// <summary>The snapshot's format version is not the one the reader expects.</summary>
    public class VersionMismatchException : Exception
    {
        public VersionMismatchException(Version expected, Version actual, string message)
            : base(message)
        {
            Expected = expected;
            Actual = actual;
        }

        public Version Expected { get; }

        public Version Actual { get; }

        /// <summary>Expected, under the name 171's synchronization task reads it.</summary>
        public Version ExpectedVersion => Expected;

        /// <summary>Actual, under the name 171's synchronization task reads it.</summary>
        public Version ActualVersion => Actual;
    }

    /// <summary>
    /// Passes every call on to the inner stream; an exception it throws is handed to the
    /// decorator function and what that returns is thrown instead.
    /// </summary>
    public class StreamExceptionDecorator : Stream
    {
        private readonly Stream inner;
        private readonly Func<Exception, Exception> decorate;

        public StreamExceptionDecorator(Stream inner, Func<Exception, Exception> decorate)
        {
            this.inner = Ellavan.Common.Sit.Throw.IfNullElseReturn(inner, nameof(inner));
            this.decorate = Ellavan.Common.Sit.Throw.IfNullElseReturn(decorate, nameof(decorate));
        }

        private T Run<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (Exception e)
            {
                throw decorate(e);
            }
        }

        private void Run(Action action)
        {
            Run(() => { action(); return 0; });
        }

        public override bool CanRead => inner.CanRead;
        public override bool CanSeek => inner.CanSeek;
        public override bool CanWrite => inner.CanWrite;
        public override long Length => Run(() => inner.Length);

        public override long Position
        {
            get => Run(() => inner.Position);
            set => Run(() => inner.Position = value);
        }

        public override void Flush() => Run(inner.Flush);
        public override int Read(byte[] buffer, int offset, int count) => Run(() => inner.Read(buffer, offset, count));
        public override long Seek(long offset, SeekOrigin origin) => Run(() => inner.Seek(offset, origin));
        public override void SetLength(long value) => Run(() => inner.SetLength(value));
        public override void Write(byte[] buffer, int offset, int count) => Run(() => inner.Write(buffer, offset, count));

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
