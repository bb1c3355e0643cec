/*
 * Numbers stored object kinds 1 to 5 in declaration order.
 */
namespace Ellavan.DDC.SharePointCoreCommon
{
    public enum DbDataObjectType
    {
        SiteCollection = 1,
        Site,
        List,
        Document,
        ListItem
    }
}
