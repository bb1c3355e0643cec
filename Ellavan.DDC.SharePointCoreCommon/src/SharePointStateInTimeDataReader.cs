/*
 * Runs each state-in-time read of a wrapped reader inside ImpersonationWorker.DoWork, passing it
 * the auditor connection taken from the user configuration, and returns what DoWork returns. The
 * four public methods differ only in which wrapped method their lambda calls, so this class adds
 * impersonation without any query logic of its own.
 */
using System.Collections.Generic;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;

namespace Ellavan.DDC.SharePointCoreCommon
{
    public class SharePointStateInTimeDataReader : ISharePointStateInTimeSqlDataReader
    {
        private readonly ISharePointStateInTimeSqlDataReader _sqlDataReader;
        private readonly DataDiscoveryConfiguration _configuration;
        private readonly Connection _connection;

        public SharePointStateInTimeDataReader(ISharePointStateInTimeSqlDataReader sqlDataReader, DataDiscoveryConfiguration configuration)
        {
            _sqlDataReader = sqlDataReader;
            _configuration = configuration;
            // The connection is read once, here, so the auditor settings must be in place before
            // construction; a null UserConfiguration or EllavanAuditorSettings throws
            // NullReferenceException.
            _connection = configuration.UserConfiguration.EllavanAuditorSettings.Connection;
        }

        private ISharePointStateInTimeSqlDataReader GetSqlDataReader()
        {
            return _sqlDataReader;
        }

        private DataDiscoveryConfiguration GetConfiguration()
        {
            return _configuration;
        }

        private Connection GetConnection()
        {
            return _connection;
        }

        public IEnumerable<SharePointSiteCollectionObject> ReadSiteCollections()
        {
            return ImpersonationWorker.DoWork(GetConnection(), () => GetSqlDataReader().ReadSiteCollections());
        }

        public IList<SharePointParentDependencyObject> ReadParentByObject(IEnumerable<SharePointDataClassificationObject> classificationObjects)
        {
            // The arguments are captured by the lambda and reach the wrapped reader only when
            // DoWork invokes it; nothing is enumerated here.
            return ImpersonationWorker.DoWork(GetConnection(), () => GetSqlDataReader().ReadParentByObject(classificationObjects));
        }

        public IList<SharePointSitParentObject> ReadSiteCollectionHierarchyTree(SharePointDataClassificationObject siteCollectionObject)
        {
            return ImpersonationWorker.DoWork(GetConnection(), () => GetSqlDataReader().ReadSiteCollectionHierarchyTree(siteCollectionObject));
        }

        public IList<SharePointSitPathObject> ReadObjectPath(IEnumerable<SharePointDataClassificationObject> classificationObject)
        {
            return ImpersonationWorker.DoWork(GetConnection(),() => GetSqlDataReader().ReadObjectPath(classificationObject));
        }
    }
}
