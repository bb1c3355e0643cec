// Stand-in for the obfuscator's string decoder (src/StringTable.cs, moved there from C.cs and kept
// out of the compile): its encrypted resource and the helper types it calls (AssemblyFingerprint,
// IValueHolder, IEnumerableSource, IteratorHost) are not in the tree, and nothing is decoded here.
// GetString and bm (the name other files call it by) return the key's number as text.
using System.Globalization;

internal static class StringTable
{
    internal static string GetString(int index)
    {
        return index.ToString(CultureInfo.InvariantCulture);
    }

    internal static string bm(int index)
    {
        return GetString(index);
    }
}
