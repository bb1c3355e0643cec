/*
 * Reports whether a list has elements, throwing ArgumentNullException when given null.
 */
using System;
using System.Collections.Generic;

internal static class CollectionChecks
{
    internal static bool HasItems<T>(List<T> items)
    {
        if (items == null)
        {
            throw new ArgumentNullException();
        }

        return items.Count != 0;
    }
}
