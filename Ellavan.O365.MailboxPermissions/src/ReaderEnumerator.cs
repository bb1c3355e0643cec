/*
 * Turns a collection reader into an IEnumerator: each MoveNext reads one item until the reader
 * reports end of storage. The factory delegate opens a fresh reader at construction and again on
 * Reset.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Services.IO;

sealed class ReaderEnumerator<T> : IEnumerator<T>, IDisposable, System.Collections.IEnumerator
{
    private ICollectionReader<T> _enum;
    private Func<ICollectionReader<T>> _enumFunc;
    private T _current;

    public ReaderEnumerator(Func<ICollectionReader<T>> enumFunc)
    {
        _enumFunc = enumFunc;
        _enum = _enumFunc();
    }

    public void Dispose()
    {
        _enum?.Dispose();
        _enum = null;
    }

    public bool MoveNext()
    {
        // This loop body runs at most once. At end of storage, Current is reset to default(T).
        while (!_enum.EndOfStorage)
        {
            SetCurrent(_enum.ReadItem());
            return true;
        }
        SetCurrent(default(T));
        return false;
    }

    public void Reset()
    {
        _enum.Dispose();
        _enum = _enumFunc();
    }

    public T Current => _current;
    private void SetCurrent(T value)
    {
        _current = value;
    }
    object System.Collections.IEnumerator.Current => Current;
}
