// Stand-in for the obfuscator's hidden-string decoder of 121 (ResourceStringDecoder.cs, kept out of
// the compile: the encrypted resource it reads is not in the tree). Nothing is decoded here: GetString
// returns the key's number as text.
using System.Globalization;

internal static partial class ResourceStringDecoder
{
    internal static string GetString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
