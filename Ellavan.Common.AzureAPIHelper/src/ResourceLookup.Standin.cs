// Stand-in for the obfuscator's hidden string decoder of this assembly (ResourceLookup.co(int)), lost
// from the decompiled tree with its encrypted strings. It decodes nothing: it returns the key's number
// as text (the hidden strings are not recreated).
using System.Globalization;

internal static class ResourceLookup
{
    internal static string co(int key)
    {
        return key.ToString(CultureInfo.InvariantCulture);
    }
}
