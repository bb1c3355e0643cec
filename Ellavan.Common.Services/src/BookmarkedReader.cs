/*
 * Reads items from a positional collection reader for a buffer context, pairing each item with a
 * bookmark so progress can be committed back to the context. The context info supplies the
 * starting position at construction, gates each read on its open state, and receives committed
 * bookmarks. The reader is released by Dispose, not by Close.
 */
using System;
using Ellavan.Common.Services.IO;

internal sealed class BookmarkedReader<T> : IBookmarkBasedReader<T>, IDisposable
{
    /// <summary>
    /// Each item is returned with a bookmark of the reader position after the read, so committing
    /// that bookmark resumes at the following item.
    /// </summary>
    public BookmarkedItem<T> Read()
    {
        if (_info.State != BufferContextState.Open)
        {
            throw new InvalidOperationException(Ellavan.Common.Services.Exceptions.Messages.DeletedContextAccess);
        }

        return new BookmarkedItem<T>(Reader.ReadItem(), new Bookmark(Reader.Position));
    }

    #region Properties
    /// <summary>
    /// A context that is not open reports its end, so a caller looping on this stops before Read,
    /// which would throw.
    /// </summary>
    public bool EndOfContext
    {
        get
        {
            if (_info.State == BufferContextState.Open)
            {
                return Reader.EndOfStorage;
            }

            return true;
        }
    }

    #region Info
    private IBufferContextInfo _info;
    #endregion

    #region Reader
    private IPositionalCollectionReader<T> _reader;

    private IPositionalCollectionReader<T> Reader
    {
        get { return _reader; }
    }
    #endregion

    #endregion

    #region Methods

    #region Ctor
    /// <summary>
    /// The reader is stored before the position is applied because the Reader property reads that
    /// field; the reader then resumes at the bookmark the context last committed.
    /// </summary>
    public BookmarkedReader(IBufferContextInfo info, IPositionalCollectionReader<T> reader)
    {
        SetReader(reader);
        _info = info;
        Reader.Position = info.Bookmark.Position;
    }
    #endregion

    #region SetReader
    private void SetReader(IPositionalCollectionReader<T> reader)
    {
        _reader = reader;
    }
    #endregion
    /// <summary>
    /// Only the shared context info is updated; this reader's own position is unchanged.
    /// </summary>
    public void Commit(Bookmark bookmark)
    {
        _info.Bookmark = bookmark;
    }
    #endregion

    #region Disposed
    private bool _disposed = false;
    internal bool IsDisposed()
    {
        return _disposed;
    }

    private void SetDispose(bool disposed)
    {
        _disposed = disposed;
    }
    #endregion
    /// <summary>
    /// Closes the context but leaves the reader open.
    /// </summary>
    public void Close()
    {
        _info.Close();
    }

    #region IDisposable members

    /// <summary>
    /// Clearing the reader makes a repeated Dispose skip it and only set the flag again.
    /// </summary>
    public void Dispose()
    {
        if (Reader != null)
        {
            Reader.Dispose();
            SetReader(null);
        }
        SetDispose(true);
    }
    #endregion
}
