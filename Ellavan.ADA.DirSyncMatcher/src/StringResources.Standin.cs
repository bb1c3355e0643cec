// Stand-in for the obfuscator's hidden-string decoder of this assembly (StringResources.GetString):
// its encrypted resource is not in the tree and nothing is decoded here. GetString returns the
// key's number as text.
using System.Globalization;

internal static class StringResources
{
    internal static string GetString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
