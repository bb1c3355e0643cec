// Stand-in for the provider's hidden-string decoders (classes a, b and f of the obfuscated build),
// whose encoded data is not in the tree. It decodes nothing: f.bn returns the key's number as text,
// and the parameterless ones return their own name.
internal static class a
{
    public static string ad() { return "a.ad"; }
    public static string x() { return "a.x"; }
    public static string z() { return "a.z"; }
}

internal static class b
{
    public static string aq() { return "b.aq"; }
    public static string au() { return "b.au"; }
}

internal static class f
{
    public static string bn(int key) { return key.ToString(); }
}
