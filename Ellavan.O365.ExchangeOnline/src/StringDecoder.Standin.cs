// Stand-in for the obfuscator's hidden-string decoder p.da(int) (its class and encrypted strings are
// not in the tree). It decodes nothing: it returns the key's number as text.
internal static class p
{
    public static string da(int key)
    {
        return key.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
