// Stand-in for the product's hidden string table of Ellavan.O365.Spa.App (its decoder is not in the
// tree). It decodes nothing: it returns the key's number as text.
using System.Globalization;

internal static class StringLookup
{
    internal static string Get(int key)
    {
        return key.ToString(CultureInfo.InvariantCulture);
    }

    internal static string cw(int key)
    {
        return key.ToString(CultureInfo.InvariantCulture);
    }
}
