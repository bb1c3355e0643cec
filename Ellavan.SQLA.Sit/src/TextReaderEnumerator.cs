/*
 * Enumerates a text source line by line, turning each line into a T with the parser. The reader is
 * made by the factory on the first MoveNext. It is disposed and cleared when the input ends or on
 * Reset, so the next read after a Reset calls the factory again for a fresh reader. ReaderState
 * controls when Current may be read: only after a successful MoveNext. If the parser throws, the
 * state becomes Error and the exception is rethrown, but the reader stays open, so the next
 * MoveNext goes on with the following line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

internal sealed partial class TextReaderEnumerator<T> : IEnumerator<T>
{
    private readonly Func<string, T> m_Parser;
    private readonly Func<TextReader> m_TextReaderFactory;

    private T m_Current;
    private bool m_IsDisposed;
    private ReaderState m_OperationState;
    private TextReader m_TextReader;

    public TextReaderEnumerator(Func<string, T> parser, Func<TextReader> textReaderFactory)
    {
        if (parser == null)
            throw new ArgumentNullException("parser");

        if (textReaderFactory == null)
            throw new ArgumentNullException("textReaderFactory");

        m_Parser = parser;
        m_TextReaderFactory = textReaderFactory;
    }

    public T Current
    {
        get
        {
            ThrowIfDisposed();
            if (m_OperationState != ReaderState.Success)
                throw new InvalidOperationException();
            return m_Current;
        }
    }
    object IEnumerator.Current
    {
        get
        {
            return Current;
        }
    }

    public bool MoveNext()
    {
        ThrowIfDisposed();

        // After the end, the reader is already null; returning here stops GetTextReader from
        // calling the factory and starting over.
        if (m_OperationState == ReaderState.End)
            return false;

        // Clearing first means a failed parse or the end of input never leaves the previous item
        // in m_Current.
        ClearCurrent();

        string line = GetTextReader().ReadLine();
        if (line == null)
        {
            TryDispose();
            m_OperationState = ReaderState.End; // normal end of enumeration
            return false;
        }

        try
        {
            m_Current = m_Parser(line);
            m_OperationState = ReaderState.Success;
            return true;
        }
        catch (Exception)
        {
            // In the Error state, Current throws InvalidOperationException until a later MoveNext
            // succeeds.
            m_OperationState = ReaderState.Error;
            throw;
        }
    }

    /// <summary>
    /// Reset goes back to NotStarted without reading anything; the factory is called again only on
    /// the next MoveNext.
    /// </summary>
    public void Reset()
    {
        ThrowIfDisposed();

        TryDispose();
        ClearCurrent();

        m_OperationState = ReaderState.NotStarted;
    }

    private TextReader GetTextReader()
    {
        if (m_TextReader == null)
            m_TextReader = m_TextReaderFactory();
        return m_TextReader;
    }

    private void TryDispose()
    {
        if (m_TextReader != null)
        {
            m_TextReader.Dispose();
            m_TextReader = null;
        }
    }

    private void ClearCurrent()
    {
        m_Current = default(T);
    }

    private void ThrowIfDisposed()
    {
        if (m_IsDisposed)
            throw new ObjectDisposedException(null);
    }

    private enum ReaderState
    {
        NotStarted,
        Success,
        Error,
        End
    }
}
