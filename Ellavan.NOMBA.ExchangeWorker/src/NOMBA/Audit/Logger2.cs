// Stand-in for the product's hidden constant table Ellavan.Platform.LogActivity.Logger2 (its real
// values are hidden and not in the tree). It decodes nothing: each value is the empty value of its
// kind (an empty GUID, an empty command list, an empty name).
namespace Ellavan.Platform.LogActivity
{
    internal static class Logger2
    {
        /// <summary>Data source GUID of the accumulated common settings.</summary>
        internal const string _VULVA_RIPE = "00000000-0000-0000-0000-000000000000";
        /// <summary>Commands to import when the session opens; empty imports them all.</summary>
        internal const string _WILD_SHEEP_HE = "";
        /// <summary>The value a mounted database's server attribute is compared with.</summary>
        internal const string _WINE_DESERT = "";
    }
}
