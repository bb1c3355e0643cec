// Stand-in for the obfuscator's string decoder of this assembly (global::e.ek), which is missing
// from the tree. It decodes nothing: it returns the key's number as text.
internal static class e
{
    internal static string ek(int key)
    {
        return key.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
