// Stand-in for the obfuscator's hidden-string decoder of this assembly (StringResources.ResolveString):
// its encrypted resource is not in the tree and nothing is decoded here. ResolveString returns the
// key's number as text, so the Graph paths and names read through it are numbers at run time.
using System.Globalization;

internal static class StringResources
{
    internal static string ResolveString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
