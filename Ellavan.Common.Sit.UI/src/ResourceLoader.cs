// Stand-in for the obfuscator's string decoder, which is not in the tree: nothing is decoded here.
// Lookup returns the key's number as text.
using System.Globalization;

static internal class ResourceLoader
{
	internal static string Lookup(int id)
	{
		return id.ToString(CultureInfo.InvariantCulture);
	}
}
