// Stand-in for the obfuscator's string decoder of Ellavan.ADA.Workflow (src/ResourceStrings.cs, kept
// out of the compile): its encrypted resource and its decoder types (DecoderOptions, ResourceStreamReader)
// are not in the tree, and nothing is decoded here. LookupString returns the key's number as text.
using System.Globalization;

internal static partial class ResourceStrings
{
    internal static string LookupString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
