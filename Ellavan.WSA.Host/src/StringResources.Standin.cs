// Stand-in for the obfuscator's string decoder of Ellavan.WSA.Host (StringResources.cs, kept out of
// the compile): that decoder reads an encrypted embedded resource that is not in the tree. This one
// decodes nothing: DecodeString returns the key's number as text.
using System.Globalization;

internal static class StringResources
{
	internal static string DecodeString(int id)
	{
		return id.ToString(CultureInfo.InvariantCulture);
	}
}
