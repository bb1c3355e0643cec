/*
 * Wraps another Stream so that its blocking operations run through an Executor supplied by the
 * caller. Flush, Read, Write, Seek, SetLength and the Position setter are each packed into a
 * delegate and handed to the executor, which returns the inner call's result. The capability
 * flags, Length and the Position getter go straight to the inner stream. The wrapper owns the
 * inner stream and disposes it along with itself.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Ellavan.Common.AzureApi
{
    /// <summary>
    /// Provides timeouts for synchronous operations of <see cref="Stream"/> object.
    /// </summary>
    [SuppressMessage ("Ellavan.Coding", "LargeClass", Justification = "It's formatted as a set of delegates.")]
    public class TimeoutStream : Stream
    {
        /// <summary>
        /// The wrapped stream that every member forwards to.
        /// </summary>
        private readonly Stream m_stream;
        /// <summary>
        /// Runs each forwarded I/O delegate, so what happens on a delay or a failure is decided by
        /// this object.
        /// </summary>
        private readonly Executor m_executor;

        public TimeoutStream(Stream stream, Executor executor)
        {
            m_stream = stream;
            m_executor = executor;
        }

        /// <summary>
        /// Overload for operations that return a value, such as the byte count from Read or the new
        /// position from Seek.
        /// </summary>
        private TResult Execute<TResult>(Func<TResult> action)
        {
            return m_executor.Execute(action);
        }

        private void Execute(Action action)
        {
            m_executor.Execute(action);
        }

        public override void Flush()
        {
            Execute(m_stream.Flush);
        }

        /// <summary>
        /// The inner stream is disposed only on explicit disposal and not on the finalizer path,
        /// before the base class cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_stream.Dispose();
            }
            base.Dispose(disposing);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // The lambda captures buffer, offset and count so that the executor can invoke it
            // later with no arguments. Its result is the count that the inner stream reports.
            Func<int> action = () => m_stream.Read(buffer, offset, count);
            return Execute(action);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            Func<long> action = () => m_stream.Seek(offset, origin);
            return Execute(action);
        }

        public override void SetLength(long value)
        {
            Action action = () => m_stream.SetLength(value);
            Execute(action);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            Action action = () => m_stream.Write(buffer, offset, count);
            Execute(action);
        }

        public override long Position
        {
            get
            {
                // Reading the position bypasses the executor and calls the inner stream directly.
                return m_stream.Position;
            }
            set
            {
                // Assigning the position is routed through the executor, unlike the getter above.
                Action action = () => m_stream.Position = value;
                Execute(action);
            }
        }

        public override bool CanRead
        {
            get { return m_stream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return m_stream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return m_stream.CanWrite; }
        }

        public override long Length
        {
            get { return m_stream.Length; }
        }
    }
}
