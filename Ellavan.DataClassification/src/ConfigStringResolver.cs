// Stand-in for the assembly's hidden-string decoder, which is missing from the tree. It decodes
// nothing: it returns the key's number as text (the hidden strings are not recreated).
internal static class ConfigStringResolver
{
    public static string dk(int key)
    {
        return key.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
