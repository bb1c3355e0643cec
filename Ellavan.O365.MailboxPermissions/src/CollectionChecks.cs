using System.Collections.Generic;

/// <summary>
/// List's checks
/// </summary>
static class CollectionChecks
{
    /// <summary>
    /// Check for any items in list
    /// </summary>
    /// <typeparam name="T">Generic type of list</typeparam>
    /// <param name="list">The reference on list</param>
    /// <returns> true if the list contains one or more items; otherwise, false. </returns>
    internal static bool HasItems<T>(List<T> list)
    {
        // A null list is an error rather than "no items", so callers cannot treat a missing list
        // as empty.
        if (list == null)
        {
            throw new System.ArgumentNullException();
        }

        return list.Count > 0;
    }
}
