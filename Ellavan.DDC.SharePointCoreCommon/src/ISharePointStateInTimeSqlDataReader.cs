/*
 * Declares the state-in-time reads: all site collections, parent links and paths for a batch of
 * classification objects, and one site collection's hierarchy tree, which
 * SharePointStateInTimeSqlDataReader queries from SQL and SharePointStateInTimeDataReader wraps.
 */
using System.Collections.Generic;

namespace Ellavan.DDC.SharePointCoreCommon
{
    public interface ISharePointStateInTimeSqlDataReader
    {
        IEnumerable<SharePointSiteCollectionObject> ReadSiteCollections();

        IList<SharePointParentDependencyObject> ReadParentByObject(IEnumerable<SharePointDataClassificationObject> classificationObjects);

        IList<SharePointSitParentObject> ReadSiteCollectionHierarchyTree(SharePointDataClassificationObject siteCollectionObject);

        IList<SharePointSitPathObject> ReadObjectPath(IEnumerable<SharePointDataClassificationObject> classificationObject);
    }
}
