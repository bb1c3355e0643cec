// Stand-in for the obfuscator's string decoder EllavanLocalization (not in the tree): nothing is
// decoded here; db returns the key's number as text.
using System.Globalization;

internal static class EllavanLocalization
{
    internal static string db(int index)
    {
        return index.ToString(CultureInfo.InvariantCulture);
    }
}
