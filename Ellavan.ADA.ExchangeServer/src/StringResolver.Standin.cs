// Stand-in for the obfuscator's string decoder, lost from the decompiled tree: its encrypted
// resource is not in the tree, and nothing is decoded here. ResolveString returns the key's number
// as text, so the cmdlet and parameter names it hides stay unknown (those commands fail at run time).
using System.Globalization;

internal static class StringResolver
{
    internal static string ResolveString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
