/*
 * Resolves snapshot locations: a folder and a path object for the shared data and for each site
 * collection id.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.PathResolver
{
    interface IPathResolver
    {
        string GetCommonFolder();

        CommonPath GetCommonPath();

        string GetSiteCollectionFolder(int siteCollectionId);

        SiteCollectionPath GetSiteCollectionPath(int siteCollectionId);
    }
}
