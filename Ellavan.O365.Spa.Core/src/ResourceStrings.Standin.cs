// Stand-in for the obfuscator's hidden-string decoder of this assembly (ResourceStrings.GetString),
// lost from the decompiled tree. It decodes nothing: it returns the key's number as 32 zero-padded
// decimal digits (a negative key as its unsigned value), so that a hidden id parses as a GUID in "N"
// form and still reads as the key. The hidden resources are not recreated.
using System.Globalization;

internal static class ResourceStrings
{
    internal static string GetString(int id)
    {
        return unchecked((uint)id).ToString("D32", CultureInfo.InvariantCulture);
    }
}
