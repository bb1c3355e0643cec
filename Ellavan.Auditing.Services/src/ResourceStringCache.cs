using System.Globalization;

/// <summary>
/// Stand-in for the obfuscator's string decoder, which is not in the tree. It decodes nothing:
/// GetString returns the key's number as text. The hidden strings are not recreated.
/// </summary>
internal static class ResourceStringCache
{
	public static string GetString(int key)
	{
		return key.ToString(CultureInfo.InvariantCulture);
	}
}
