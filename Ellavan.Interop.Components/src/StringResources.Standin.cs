// Stand-in for the missing half of the obfuscator's string decoder: its encrypted resource is not
// in the tree, and nothing is decoded here. Resolve returns the key's number as text.
using System.Globalization;

internal static partial class StringResources
{
	internal static string Resolve(int id, bool cacheResult)
	{
		string value = id.ToString(CultureInfo.InvariantCulture);
		if (cacheResult)
			cache[id] = value;

		return value;
	}
}
