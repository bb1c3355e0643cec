// Stand-in for the obfuscator's string decoder StringTable (LookupString), lost from the decompiled
// tree with its encrypted strings. It decodes nothing: LookupString(key) returns the key's number as
// text. The hidden strings are not recreated.
using System.Globalization;

internal static class StringTable
{
    internal static string LookupString(int key)
    {
        return key.ToString(CultureInfo.InvariantCulture);
    }
}
