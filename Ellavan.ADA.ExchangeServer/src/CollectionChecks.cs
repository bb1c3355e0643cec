using System.Collections.Generic;

/// <summary>
/// Emptiness check the audit log enumerators call on their file lists.
/// </summary>
internal static class CollectionChecks
{
    /// <summary>
    /// False for a null or empty list.
    /// </summary>
    internal static bool HasItems<T>(this List<T> list)
    {
        return list != null && list.Count > 0;
    }
}
