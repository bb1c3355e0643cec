/*
 * Provides emptiness checks for lists and arrays that throw ArgumentNullException on null input
 * rather than treating null as empty.
 */
using System.Collections.Generic;

internal static class CollectionChecks
{
    internal static bool ListHasItems<T>(List<T> list)
    {
        if (list == null)
            throw new System.ArgumentNullException();

        return list.Count != 0;
    }

    internal static bool ArrayHasItems<T>(T[] array)
    {
        if (array == null)
            throw new System.ArgumentNullException();

        return array.Length != 0;
    }
}
