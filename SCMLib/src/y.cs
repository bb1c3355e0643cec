// Stand-in for the obfuscator's string decoder `y`, lost from the decompiled tree. It decodes
// nothing: di(key) returns the key's number as text. The hidden strings are not recreated.
internal static class y
{
    internal static string di(int key)
    {
        return key.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
