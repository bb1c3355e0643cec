/*
 * Fixes each object kind's value explicitly, from SiteCollection 1 to Folder 6.
 */
namespace Ellavan.DDC.SharePointCoreCommon
{
    public enum SharePointApiDbDataObjectType
    {
        SiteCollection = 1,
        Site = 2,
        List = 3,
        Document = 4,
        ListItem = 5,
        Folder = 6
    };
}
