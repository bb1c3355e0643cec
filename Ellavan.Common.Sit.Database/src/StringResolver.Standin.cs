// Stand-in for the obfuscator's string decoder, lost from the decompiled tree: its encrypted
// resource is not in the tree, and nothing is decoded here. ResolveString returns the key's number
// as text (so LocalizedMessages names a resource that is not shipped).
using System.Globalization;

internal static class StringResolver
{
    internal static string ResolveString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
