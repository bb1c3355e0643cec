// Stand-in for the obfuscator's string decoder of Ellavan.ADA.StateInTimeDataProvider (its class and
// encrypted resource are not in the tree): nothing is decoded here. GetString returns the key's number as text.
using System.Globalization;

internal static class ResourceStrings
{
    internal static string GetString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
