/*
 * Gives the common folder and path, and each site collection's folder and path, keyed by int id.
 */
namespace Ellavan.Spa.Sit.Snapshot.PathResolver
{
    interface IPathResolver
    {
        string GetCommonFolder();

        CommonPath GetCommonPath();

        string GetSiteCollectionFolder(int siteCollectionId);

        SiteCollectionPath GetSiteCollectionPath(int siteCollectionId);
    }
}
