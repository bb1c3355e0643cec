// Stand-in for the obfuscator's string decoder of Ellavan.ADA.DataRiskCounters (src/ResourceStrings.cs,
// moved there whole out of DataRiskCounters.cs and kept out of the compile): its encrypted resource and
// the helpers it calls (AssemblyFingerprint, IteratorFactories, IScanCollection) are not in the tree, and
// nothing is decoded here. GetString returns the key's number as text.
using System.Globalization;

internal static class ResourceStrings
{
    internal static string GetString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
