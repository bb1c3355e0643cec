// Stand-in for the obfuscator's string decoder, whose class and encrypted resource are not in the
// tree: it decodes nothing and returns the key's number as text.
namespace Ellavan.DDC.SharePointCoreCommon
{
    internal static class ResourceStringDecoder
    {
        public static string GetString(int key)
        {
            return key.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
