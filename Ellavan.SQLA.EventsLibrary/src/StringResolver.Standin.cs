// Stand-in for the obfuscator's string decoder, lost from the decompiled tree: its encrypted resource is
// not in the tree, and nothing is decoded here. GetCachedString returns the key's number as text, so the
// statements, file name parts and messages it hides stay unknown (the trace statements fail at run time).
using System.Globalization;

internal static class StringResolver
{
    internal static string GetCachedString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
