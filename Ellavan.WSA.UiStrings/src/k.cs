// Stand-in for the obfuscator's string decoder `k`, lost from the decompiled tree. It decodes
// nothing: mr(key) returns the key's number as text. The hidden strings are not recreated.
internal static class k
{
    internal static string mr(int key)
    {
        return key.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
