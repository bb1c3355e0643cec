// Stand-in for the obfuscator's string decoder (global::v.cv), which is not in this part's tree:
// nothing is decoded here, cv returns the key's number as text.
using System.Globalization;

internal static class v
{
    internal static string cv(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
