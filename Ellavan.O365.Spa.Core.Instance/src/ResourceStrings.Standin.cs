// Stand-in for the obfuscator's hidden-string decoder of this assembly (ResourceStrings.GetString),
// lost from the decompiled tree. It decodes nothing: it returns the key's number as text (the hidden
// resources are not recreated).
using System.Globalization;

internal static class ResourceStrings
{
    internal static string GetString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
