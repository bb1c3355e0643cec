// Stand-in for the obfuscator's string decoder, which is not in this part's tree: nothing is
// decoded here. DecodeString returns the key's number as 32 zero-padded decimal digits (a negative key
// as its unsigned value), so that a hidden id parses as a GUID in "N" form and still reads as the key.
using System.Globalization;

internal static class StringDecoder
{
    internal static string DecodeString(int id)
    {
        return unchecked((uint)id).ToString("D32", CultureInfo.InvariantCulture);
    }
}
