/*
 * Holds a list of items built from the given sequence and reads it through a settable cursor.
 * ReadItem returns the item at Position and advances it, EndOfStorage compares Position with the
 * count, and Reset rewinds to zero. Dispose clears the list and sets a flag that the other reading
 * members check first.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

internal sealed class ItemSource<TValue> : IPositionalCollectionReader<TValue>, ICollectionReader<TValue>, IDisposable
{
    private bool _disposed;
    private List<TValue> _list = new List<TValue>();

    public ItemSource(IEnumerable<TValue> items)
    {
        _list.AddRange(items);
    }

    public long Position { get; set; }

    public bool EndOfStorage
    {
        get
        {
            ThrowHelper.ThrowIfDisposed(IsDisposed(), GetType().Name);

            return Position >= _list.Count;
        }
    }

    public void Reset()
    {
        ThrowHelper.ThrowIfDisposed(IsDisposed(), GetType().Name);
        Position = 0L;
    }

    public TValue ReadItem()
    {
        ThrowHelper.ThrowIfDisposed(IsDisposed(), GetType().Name);

        if (Position < _list.Count)
        {
            // The cast suits the list indexer; the postfix increment returns index 0, then leaves
            // Position at 1.
            return _list[(int)Position++];
        }

        // Past the end, returns default without throwing and leaves Position unchanged.
        return default(TValue);
    }

    public IEnumerable<TValue> ReadToEnd()
    {
        // As an iterator, this check runs at first enumeration, not at the call.
        ThrowHelper.ThrowIfDisposed(IsDisposed(), GetType().Name);
        while (!EndOfStorage)
        {
            yield return ReadItem();
        }
    }

    public void Dispose()
    {
        Position = 0L;
        _list.Clear();
        SetDisposed(value: true);
    }

    public bool IsDisposed()
    {
        return _disposed;
    }

    private void SetDisposed(bool value)
    {
        _disposed = value;
    }
}
