/*
 * Writes each item as one line, using the formatter, to a TextWriter that the factory makes on the
 * first write. Items can be given one at a time or as a sequence. Complete and Dispose both
 * delegate to Close. Put throws ObjectDisposedException once m_IsDisposed is set.
 */
using Ellavan.SQLA.Sit.Snapshot.Common;
using System;
using System.Collections.Generic;
using System.IO;

internal sealed partial class TextWriterConsumer<T> : IDisposableConsumer<T>
{
    private readonly Func<T, string> m_Formatter;
    private readonly Func<TextWriter> m_TextWriterFactory;

    private bool m_IsDisposed;

    private TextWriter m_TextWriter;

    public TextWriterConsumer(Func<T, string> formatter, Func<TextWriter> textWriterFactory)
    {
        if (formatter == null)
            throw new ArgumentNullException("formatter");

        if (textWriterFactory == null)
            throw new ArgumentNullException("textWriterFactory");

        m_Formatter = formatter;
        m_TextWriterFactory = textWriterFactory;
    }

    public void Put(T item)
    {
        ThrowIfDisposed();
        WriteItem(item);
    }
    public void Put(IEnumerable<T> items)
    {
        ThrowIfDisposed();
        WriteItems(items);
    }

    public void Complete()
    {
        Close();
    }

    public void Dispose()
    {
        Close();
    }

    private void WriteItem(T item)
    {
        TextWriter tw = GetTextWriter();
        tw.WriteLine(m_Formatter(item));
    }

    /// <summary>
    /// All items in the sequence share one writer, and a formatter exception stops the loop with
    /// the earlier lines already written.
    /// </summary>
    private void WriteItems(IEnumerable<T> items)
    {
        T currentItem = default(T);

        TextWriter tw = GetTextWriter();
        foreach (T item in items)
        {
            currentItem = item;
            tw.WriteLine(m_Formatter(currentItem));
        }
    }

    private TextWriter GetTextWriter()
    {
        // The factory is called only when the first item is written, so a consumer that never
        // receives items never opens a writer.
        if (m_TextWriter == null)
            m_TextWriter = m_TextWriterFactory();
        return m_TextWriter;
    }

    private void ThrowIfDisposed()
    {
        if (m_IsDisposed)
            throw new ObjectDisposedException(null);
    }
}
