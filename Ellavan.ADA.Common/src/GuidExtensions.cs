using System;
using System.Linq;

internal static class GuidExtensions
{
    /// <summary>
    /// Formats the GUID bytes one by one, each preceded by a separator.
    /// </summary>
    internal static string ToIdentityString(this Guid guid)
    {
        byte[] bytes = guid.ToByteArray();
        return bytes.Aggregate(string.Empty, (result, value) => result + ResourceStrings.GetString(-1403017144) + value.ToString(ResourceStrings.GetString(-1403000030)));
    }
}
