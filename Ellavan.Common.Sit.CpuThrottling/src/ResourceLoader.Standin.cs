// Stand-in for the obfuscator's string decoder (src/ResourceLoader.cs, kept out of the compile):
// its encrypted resource and helper halves (AssemblyKeyGenerator, Sequences, ICursor,
// ResourceFlags) are not in the tree, and nothing is decoded here. GetString returns the key's
// number as text.
using System.Globalization;

static internal class ResourceLoader
{
	internal static string GetString(int id)
	{
		return id.ToString(CultureInfo.InvariantCulture);
	}
}
