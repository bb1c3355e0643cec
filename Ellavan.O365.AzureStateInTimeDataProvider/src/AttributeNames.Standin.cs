// Stand-in for the obfuscator's hidden-string decoder AttributeNames.Lookup2(int) (AttributeNames.cs
// decodes an embedded resource that is not in the tree; it is kept out of the compile). It decodes
// nothing: it returns the key's number as text.
internal static class AttributeNames
{
	internal static string Lookup2(int id)
	{
		return id.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}
}
