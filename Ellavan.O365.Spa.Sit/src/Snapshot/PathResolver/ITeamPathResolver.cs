/*
 * Team counterpart of the path resolver; its team folder and path lookups take a site collection
 * id.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.PathResolver
{
    interface ITeamPathResolver
    {
        string GetCommonFolder();

        TeamCommonPath GetCommonPath();

        string GetTeamFolder(int siteCollectionId);

        TeamPath GetTeamPath(int siteCollectionId);
    }
}
