// Stand-in for the assembly's hidden-string decoder (obfuscated class ペルソナキトリマ.ムラコーヤキトリイチ), which is
// missing from the tree. It decodes nothing: it returns the key's number as text. The hidden strings
// are not recreated.
namespace ペルソナキトリマ
{
    internal static class ムラコーヤキトリイチ
    {
        internal static string dd(int key)
        {
            return key.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
