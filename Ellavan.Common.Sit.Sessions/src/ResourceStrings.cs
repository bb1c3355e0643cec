/// <summary>
/// Stand-in for the obfuscator's hidden string decoder, lost from the decompiled tree. It decodes
/// nothing: it returns the key's number as text (the hidden resources are not recreated).
/// </summary>
internal static class ResourceStrings
{
	internal static string bb(int id)
	{
		return id.ToString();
	}
}
