using System;
using System.Collections.Generic;

/// <summary>
/// Helpers for lists
/// </summary>
internal static class ListHelpers
{
    /// <summary>
    /// Checks the list for nullability and actual items
    /// </summary>
    /// <typeparam name="T">Type of list items</typeparam>
    /// <param name="list">List to check</param>
    /// <returns>True if list contains items, otherwise false</returns>
    internal static bool HasItems<T>(List<T> list)
    {
        // A null list throws instead of returning false, so callers must not use this as a null
        // check.
        if (list == null) throw new ArgumentNullException();

        // An empty list returns false.
        return list.Count != 0;
    }
}
