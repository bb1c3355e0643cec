/*
 * Replaces every occurrence of one fixed substring in a display name with another fixed substring.
 */
using System;

internal sealed class DisplayNameFormatter
{
    public static string NormalizeDisplayName(string displayName)
    {
        return displayName.Replace(StringDecoder.LookupString(-310019696), StringDecoder.LookupString(-310019704));
    }
}
