// Stand-in for the obfuscator's string decoder, which is not in this part's tree: nothing is
// decoded here, GetString returns the key's number as text.
using System.Globalization;

internal static class StringDecoder
{
    internal static string GetString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
