/*
 * Reads typed records from a context's saved bookmark, returning each item with the reader
 * position after it. Progress lasts only when a bookmark is passed to Commit, which stores it back
 * into the shared context.
 */
using System;

using Ellavan.ADA.Common.IO;

internal sealed class BufferContextReader<T> : IBufferContext<T>, IDisposable
{
    private IRecordReader<T> _reader;
    private readonly IBufferContextInfo _context;
    public BufferContextReader(IBufferContextInfo context, IRecordReader<T> reader)
    {
        this._reader = reader;
        // Reading resumes from the last committed position rather than from the start.
        _reader.Position = context.Bookmark.Position;
        _context = context;
    }

    public Ellavan.Common.Services.IO.BookmarkedItem<T> Read()
    {
        T item = _reader.Read();
        return new Ellavan.Common.Services.IO.BookmarkedItem<T>(item, new Ellavan.Common.Services.IO.Bookmark(_reader.Position));
    }
    public bool EndOfContext => _reader.EndOfStorage;

    public void Reset()
    {
        // The stored bookmark and the reader are both rewound to zero, so a later reader on this
        // context also starts at the beginning.
        _context.Bookmark = new Ellavan.Common.Services.IO.Bookmark(0);
        _reader.Position = 0;
    }

    public void Commit(Ellavan.Common.Services.IO.Bookmark bookmark)
    {
        _context.Bookmark = bookmark;
    }

    public void Dispose()
    {
        if (_reader != null)
        {
            _reader.Dispose();
            // Setting the reader to null makes a second Dispose do nothing.
            _reader = null;
        }
    }
}
