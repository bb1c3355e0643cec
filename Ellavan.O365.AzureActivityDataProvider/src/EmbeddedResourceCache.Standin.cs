// Stand-in for the obfuscator's hidden-string decoder EmbeddedResourceCache.LookupString(int) (its
// class and encrypted strings are not in the tree). It decodes nothing: it returns the key's number
// as text.
internal static class EmbeddedResourceCache
{
	internal static string LookupString(int key)
	{
		return key.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}
}
