// Stand-in for the tracker's localized string table (Ellavan.IUT.Library LocalizedStrings), whose
// texts are not in the tree. It decodes nothing: each accessor returns its own number as text.
namespace Ellavan.IUT.Library
{
    public static class LocalizedStrings
    {
        public static string LocalizedText001() { return "001"; }
        public static string LocalizedText096() { return "096"; }
        public static string LocalizedText122() { return "122"; }
    }
}
