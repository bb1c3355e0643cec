// Stand-in for the obfuscator's string decoder StringTable (not in the tree): nothing is decoded
// here; ev returns the key's number as text.
using System.Globalization;

internal static class StringTable
{
    internal static string ev(int index)
    {
        return index.ToString(CultureInfo.InvariantCulture);
    }
}
