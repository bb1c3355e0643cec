// Stand-in for the obfuscator's hidden-string decoder reached as Product.Formatter.SH (ConfigurationHelper),
// lost from the decompiled tree. It decodes nothing: it returns the key's number as text (the hidden
// resources are not recreated).
using System.Globalization;

internal static class Product
{
    internal static class Formatter
    {
        internal static string SH(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
