// Stand-in for the hidden string table of Ellavan.SQLA.Sit (its decoder is not in the tree; the
// callers read it as FormatStrings.Get, .GetString and .alm). It decodes nothing: it returns the
// key's number as text.
using System.Globalization;

internal static class FormatStrings
{
    internal static string Get(int key)
    {
        return key.ToString(CultureInfo.InvariantCulture);
    }

    internal static string GetString(int key)
    {
        return key.ToString(CultureInfo.InvariantCulture);
    }

    internal static string alm(int key)
    {
        return key.ToString(CultureInfo.InvariantCulture);
    }
}
