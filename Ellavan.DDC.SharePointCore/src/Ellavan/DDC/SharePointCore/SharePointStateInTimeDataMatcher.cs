/*
 * Narrows the classification sources to those that match a SharePoint site collection.
 * SupportedSources reads the site collections through the SIT SQL reader and every source through
 * the base class's classification data reader. It keeps only the sources whose page URL matches a
 * site collection path.
 */
namespace Ellavan.DDC.SharePointCore
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using CommonAPI.Interfaces;
  using DataClassification;
  using DataClassification.Core;
  using DataClassification.Interfaces;
  using DDC.SharePointCoreCommon;

  public class SharePointStateInTimeDataMatcher : StateInTimeDataMatcher
  {
    private readonly ISharePointStateInTimeSqlDataReader sitSqlDataReader;

    public SharePointStateInTimeDataMatcher(DataDiscoveryConfiguration configuration, IDataClassificationDataReader dataClassificationDataReader,
      IDataClassificationWriter dataClassificationWriter, IObjectsCountByClasses objectsCountByClasses, IDiscoveryScanWriter discoveryScanWriter,
      IDataDiscoveryTableNamesAccessor tableNamesAccessor, IDataClassificationPageBatchReader pageBatchReader,
      IMonitoringPlanItemEqualityComparerFactory mpItemEqualityComparerFactory,
      IDataDiscoveryDataSourceSupportedProperties dataSourceSupportedProperties, ILogWriter logWriter,
      IDataObjectsRequirementsDescriptor dataObjectsRequirementsDescriptor, ISharePointStateInTimeSqlDataReader sitSqlDataReader)
        : base(configuration, dataClassificationDataReader, dataClassificationWriter, objectsCountByClasses,
            discoveryScanWriter, tableNamesAccessor, pageBatchReader, mpItemEqualityComparerFactory,
            dataSourceSupportedProperties, logWriter,
            dataObjectsRequirementsDescriptor)
    {
      this.sitSqlDataReader = sitSqlDataReader;
    }

    private ISharePointStateInTimeSqlDataReader SitSqlDataReader => sitSqlDataReader;

    protected override HashSet<DataClassificationObject> SupportedSources()
    {
      // The set compares ordinally and ignores case, so URLs that differ only in letter case still
      // match.
      HashSet<string> supportedSources =
        new HashSet<string>(SitSqlDataReader.ReadSiteCollections().Select(s => s.ObjectPath), StringComparer.OrdinalIgnoreCase);

      HashSet<DataClassificationObject> sources = DataClassificationDataReader.ReadSources();

      // Filters the set in place and returns the same instance. Example: with site collection path
      // /sites/Team, a source whose PageUrl is /SITES/team is kept, while /sites/Other is removed.
      sources.RemoveWhere(s => !supportedSources.Contains(s.PageUrl));
      return sources;
    }
  }
}
