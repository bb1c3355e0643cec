// Stand-in for the obfuscator's string decoder `EncodedStrings`, lost from the decompiled tree. It
// decodes nothing: al(key) returns the key's number as text. The hidden strings are not recreated.
internal static class EncodedStrings
{
    internal static string al(int key)
    {
        return key.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
