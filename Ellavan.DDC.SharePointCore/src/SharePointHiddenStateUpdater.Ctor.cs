using System.Data.SqlClient;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;

/// <summary>
/// The lost half of SharePointHiddenStateUpdater: the constructor 085's
/// SharePointDataClassificationSqlDataWriter calls, handing everything to the base updater.
/// </summary>
internal sealed partial class SharePointHiddenStateUpdater
{
  public SharePointHiddenStateUpdater(DataDiscoveryConfiguration configuration, ICancellationSource cancellationSource,
      SqlConnection connection, IDataDiscoveryTableNamesAccessor tableNames, ILogWriter logWriter, IDcObjectTypesQueryBuilder queryBuilder)
      : base(configuration, cancellationSource, connection, tableNames, logWriter, queryBuilder)
  {
  }
}
