// Stand-in for the obfuscator's string decoder of ADDataCollector.Workflow (StringResources.ci(int));
// its class and encrypted strings are not in the tree. It decodes nothing: it returns the key's
// number as text.
using System.Globalization;

internal static class StringResources
{
	internal static string ci(int key)
	{
		return key.ToString(CultureInfo.InvariantCulture);
	}
}
