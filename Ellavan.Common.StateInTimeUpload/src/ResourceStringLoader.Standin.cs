// Stand-in for the obfuscator's string decoder `ResourceStringLoader`, lost from the decompiled
// tree. It decodes nothing: ResolveString(key) returns the key's number as text. The hidden
// strings are not recreated.
internal static class ResourceStringLoader
{
    internal static string ResolveString(int key)
    {
        return key.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
