/*
 * Numbers object kinds from 300 upward, so TaxonomyTerm is 306.
 */
namespace Ellavan.DDC.SharePointCoreCommon
{
    public enum DataObjectType
    {
        SiteCollection = 300,
        Document,
        ListItem,
        Site,
        List,
        Folder,
        TaxonomyTerm
    }
}
