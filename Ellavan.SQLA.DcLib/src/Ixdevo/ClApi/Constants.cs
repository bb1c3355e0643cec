// Written from its caller (IxdevoClApiService2's ConvertDocuments and ConvertContainerStats): the
// element and attribute names of the command-line API's document and statistics replies, lost from
// Ellavan.SQLA.DcLib. The tree holds none of their values: the packet root and body are those the
// library's base reads (043 IxdevoClApiService2: "/IxdevoPacket", "Body"); the other names are taken
// from the constants' own names.
namespace Ellavan.SQLA.DcLib.Ixdevo.ClApi
{
    internal static class Constants
    {
        internal static class Ixdevo
        {
            public const string NodeDocs = "/IxdevoPacket";
            public const string NodeGdr = "Body";
            public const string NodeDcs = "Documents";
            public const string NodeDoc = "Document";
            public const string AttrDocUrl = "Url";
            public const string AttrDbId = "DbId";
            public const string AttrDocOldId = "OldId";
            public const string NodeCreated = "Created";
            public const string NodeTaxNodes = "TaxonomyNodes";
            public const string AttrTaxNodeId = "TaxonomyNodeId";
            public const string AttrTaxName = "TaxonomyName";
            public const string NodeDetail = "Detail";
            public const string NdeDbDetails = "DbDetails";
            public const string AttrTag = "Tag";
            public const string NodeUrl = "Url";
            public const string NodeSiteViewsCount = "SiteViewsCount";
            public const string NodeSiteDetails = "SiteDetails";
            public const string NodeWebViewsCount = "WebViewsCount";
            public const string NodeWebDetails = "WebDetails";
            public const string NodeItemViewsCount = "ItemViewsCount";
            /// <summary>Format: {0} the exception, {1} the details node.</summary>
            public const string DbaDetailsMissed = "Failed to read the database details: {0}, node: {1}";
        }
    }
}
