/*
 * Reports whether a list has any elements, throwing ArgumentNullException for a null list rather
 * than treating it as empty.
 */
using System;
using System.Collections.Generic;

internal static class CollectionHelper
{
    internal static bool HasItems<T>(List<T> list)
    {
        if (list == null)
            throw new ArgumentNullException();

        return list.Count != 0;
    }
}
