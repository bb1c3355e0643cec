// Stand-in for the obfuscator's hidden-string decoder of this assembly (ResourceDecoder.LookupString):
// its encrypted resource is not in the tree and nothing is decoded here. LookupString returns the
// key's number as text.
using System.Globalization;

internal static class ResourceDecoder
{
    internal static string LookupString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
