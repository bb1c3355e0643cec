// Stand-in for the obfuscator's string decoder of this assembly (global::o.ge), which is missing
// from the tree. It decodes nothing: it returns the key's number as text.
internal static class o
{
    internal static string ge(int key)
    {
        return key.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}

// Stand-in for this assembly's hidden string table (global::StringResources.Get), which is missing
// from the tree. It decodes nothing: it returns the key's number as text.
internal static class StringResources
{
    internal static string Get(int key)
    {
        return key.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
