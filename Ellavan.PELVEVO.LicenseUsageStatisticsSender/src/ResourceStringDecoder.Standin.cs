// Stand-in for the obfuscator's string decoder (src/ResourceStringDecoder.cs, kept out of the
// compile): its encrypted resource and its CallerFlags half are not in the tree, and nothing is
// decoded here. LookupString returns the key's number as text.
using System.Globalization;

internal static class ResourceStringDecoder
{
	internal static string LookupString(int token)
	{
		return token.ToString(CultureInfo.InvariantCulture);
	}
}
