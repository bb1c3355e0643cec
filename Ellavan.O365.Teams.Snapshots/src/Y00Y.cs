// Stand-in for the product's hidden string table of Ellavan.O365.Teams.Snapshots (its decoder,
// read as Y00Y.DecryptString and ResourceStrings.GetString, is not in the tree). It decodes
// nothing: it returns the key's number as text.
using System.Globalization;

internal static class Y00Y
{
    internal static string DecryptString(int key)
    {
        return key.ToString(CultureInfo.InvariantCulture);
    }
}

internal static class ResourceStrings
{
    internal static string GetString(int key)
    {
        return Y00Y.DecryptString(key);
    }
}
