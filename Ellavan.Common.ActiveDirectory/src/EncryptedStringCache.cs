// Stand-in for the product's hidden string table (its decoder is not in the tree). It decodes
// nothing: it returns the key's number as text.
using System.Globalization;

internal static class EncryptedStringCache
{
    internal static string GetString(int key)
    {
        return key.ToString(CultureInfo.InvariantCulture);
    }
}
