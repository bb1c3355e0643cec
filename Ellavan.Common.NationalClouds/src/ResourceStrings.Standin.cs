// Stand-in for the obfuscator's string decoder (src/ResourceStrings.cs, kept out of the compile):
// its encrypted resource is not in the tree and nothing is decoded here. GetString returns the
// key's number as text. The hidden resources (the built-in cloud templates that Messages reads)
// are not recreated, so reading them fails at run time and the callers' error paths run.
using System.Globalization;

internal static partial class ResourceStrings
{
    internal static string GetString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
