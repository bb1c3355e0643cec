// Stand-in for ADCR's obfuscator string decoder (StringTable.aaz(int)); its class and encrypted
// strings are not in the tree. It decodes nothing: it returns the key's number as text.
using System.Globalization;

internal static class StringTable
{
	internal static string aaz(int key)
	{
		return key.ToString(CultureInfo.InvariantCulture);
	}
}
