// Stand-in for the obfuscator's string decoder StringTable (its encrypted resource is not in the
// tree): nothing is decoded here, cr returns the key's number as text.
using System.Globalization;

internal static class StringTable
{
    internal static string cr(int index)
    {
        return index.ToString(CultureInfo.InvariantCulture);
    }
}
