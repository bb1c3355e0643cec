/*
 * Combines several cursors into one. Advancing moves each cursor in list order and stops at the
 * first one that cannot advance, leaving later cursors untouched. Disposing disposes all of them.
 */
using System;
using System.Collections.Generic;

internal sealed class CompositeCheck : IDisposableCursor, IDisposable
{
    private readonly List<IDisposableCursor> _items = new List<IDisposableCursor>();

    public CompositeCheck(IEnumerable<IDisposableCursor> items)
    {
        _items.AddRange(items);
    }

    public void Dispose()
    {
        _items.ForEach(item => item.Dispose());
    }

    public bool MoveNext()
    {
        foreach (var item in _items)
        {
            if (!item.MoveNext())
                return false;
        }

        return true;
    }
}
