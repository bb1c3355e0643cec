// Stand-in for the obfuscator's string decoder j, which is not in this part's tree: nothing is
// decoded here, kd returns the key's number as text.
using System.Globalization;

internal static class j
{
    internal static string kd(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
