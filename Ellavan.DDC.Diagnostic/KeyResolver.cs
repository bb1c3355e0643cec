// Stand-in for the string decoder of Ellavan.DDC.Diagnostic, missing from the tree (callers: 084
// DataDiscoveryWindowsService). It decodes nothing: it returns the key's number as text. The hidden
// strings are not recreated.

namespace Ellavan.DDC.Diagnostic
{
    public static class KeyResolver
    {
        public static string cm(int key)
        {
            return key.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
