// The second halves of the archive line reader and writer (their disposal), and of LineSource's
// argument holder, lost from Ellavan.SQLA.Sit; written from the fields and calls of the first halves.
using System;
using System.Collections.Generic;

internal sealed partial class TextReaderEnumerator<T>
{
    public void Dispose()
    {
        if (m_IsDisposed)
            return;
        TryDispose();
        ClearCurrent();
        m_IsDisposed = true;
    }
}

internal sealed partial class TextWriterConsumer<T>
{
    /// <summary>Flushes and closes the writer once; later Put calls throw ObjectDisposedException.</summary>
    private void Close()
    {
        if (m_IsDisposed)
            return;
        m_IsDisposed = true;
        if (m_TextWriter != null)
        {
            m_TextWriter.Flush();
            m_TextWriter.Dispose();
            m_TextWriter = null;
        }
    }
}

internal static partial class LineSource
{
    private sealed partial class LineReadArgs<T>
    {
        /// <summary>Each enumeration opens the entry again through OpenStream.</summary>
        internal IEnumerator<T> ajo()
        {
            return EnumerateLines(Path, OpenStream, Selector);
        }
    }
}

namespace Ellavan.SQLA.Sit.Snapshot.Common
{
    /// <summary>An enumerable whose every enumeration gets a new enumerator from the function (LineSource).</summary>
    internal sealed class CreationPolicyEnumerable<T> : IEnumerable<T>
    {
        private readonly Func<IEnumerator<T>> createEnumerator;

        public CreationPolicyEnumerable(Func<IEnumerator<T>> createEnumerator)
        {
            this.createEnumerator = createEnumerator;
        }

        public IEnumerator<T> GetEnumerator() => createEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Ellavan.SQLA.Sit.Snapshot.Common
{
    /// <summary>The stream of an archive entry that is not there: it holds no data (ZipServerReader).</summary>
    internal sealed class StreamEmpty : System.IO.MemoryStream
    {
    }
}
