using Ellavan.CommonAPI.Interfaces;
using System.Data.SqlClient;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// The hidden-state step of an incremental upload for a data source whose writer knows its
    /// object types (written from its caller, 085's SharePointHiddenStateUpdater): the rows of
    /// each path are replaced and shown (Update) or removed (UpdateToDelete) as
    /// DataClassificationTableUpdater does; the types' query builder is kept for the derived class.
    /// </summary>
    public abstract class DataDiscoveryObjectsHiddenStateUpdater : DataClassificationTableUpdater
    {
        protected DataDiscoveryObjectsHiddenStateUpdater(DataDiscoveryConfiguration configuration, ICancellationSource cancellationSource,
            SqlConnection connection, IDataDiscoveryTableNamesAccessor tableNames, ILogWriter logWriter, IDcObjectTypesQueryBuilder queryBuilder)
            : base(configuration, cancellationSource, connection, tableNames, logWriter)
        {
            QueryBuilder = queryBuilder;
        }

        protected IDcObjectTypesQueryBuilder QueryBuilder { get; }
    }
}
