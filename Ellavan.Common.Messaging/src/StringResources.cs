// Stand-in for the product's hidden string table of Ellavan.Common.Messaging (its decoder is not in
// the tree). It decodes nothing: it returns the key's number as text.
using System.Globalization;

internal static class StringResources
{
    internal static string GetString(int key)
    {
        return key.ToString(CultureInfo.InvariantCulture);
    }
}
