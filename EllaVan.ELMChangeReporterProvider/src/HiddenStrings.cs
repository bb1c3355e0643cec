// Stand-in for the provider's hidden-string decoders (classes k and f of the obfuscated build), whose
// encoded data is not in the tree. It decodes nothing: f.bl returns the key's number as text, and the
// parameterless k.dm returns its own name.
internal static class k
{
    public static string dm() { return "k.dm"; }
}

internal static class f
{
    public static string bl(int key) { return key.ToString(System.Globalization.CultureInfo.InvariantCulture); }
}
