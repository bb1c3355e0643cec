/*
 * Small generic helpers that test a list for elements and take an array's first element, throwing
 * ArgumentNullException on null input.
 */
using System;
using System.Collections.Generic;

internal static class CollectionHelpers
{
    internal static bool HasItems<T>(List<T> list)
    {
        if (list == null)
            throw new ArgumentNullException();
        return !list.Count.Equals(0);
    }
    internal static T FirstOrDefaultItem<T>(T[] items)
    {
        if (items == null)
            throw new ArgumentNullException();
        if (items.Length == 0)
            return default(T);
        return items[0];
    }
}
