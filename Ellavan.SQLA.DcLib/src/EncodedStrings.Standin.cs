// Stand-in for the obfuscator's string decoder `EncodedStrings`, lost from the decompiled tree. It
// decodes nothing: Decode(key) returns the key's number as text. The hidden strings are not recreated.
internal static class EncodedStrings
{
    internal static string Decode(int key)
    {
        return key.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
