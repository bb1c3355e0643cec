// Stand-in for the obfuscator's string decoder (src/StringResolver.cs, kept out of the compile):
// its encrypted resource and helper halves are not in the tree, and nothing is decoded here.
// GetString returns the key's number as text.
using System.Globalization;

internal static class StringResolver
{
	internal static string GetString(int id)
	{
		return id.ToString(CultureInfo.InvariantCulture);
	}
}
