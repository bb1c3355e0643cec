namespace Ellavan.DDC.SharePointCoreCommon
{
    /// <summary>
    /// The lost half of SharePointStateInTimeSqlDataReader: the site collection query, written in
    /// its plainest form from BuildSiteCollectionQuery ({0} and {1} the archive's alias, {2} the
    /// product code) and the columns ExtractSharePointSiteCollectionObject reads.
    /// </summary>
    public partial class SharePointStateInTimeSqlDataReader
    {
        private const string SharePointGetSiteCollectionObjectsFormatString =
            "SELECT {0}.[" + Ellavan.DataClassification.Core.DataObjectsSqlDataRecordFields.SqlObjectPathField + "], " +
            "{1}.[" + Ellavan.DataClassification.Core.DataObjectsSqlDataRecordFields.SqlRecordsMonitoringPlanId + "], " +
            "{0}.[" + SharePointDataObjectsSqlDataRecordFields.SqlObjectIdField + "] " +
            "FROM [RecordsArchive] {0} WHERE {0}.[ProductCode] = {2} AND {0}.[ItemType] = 'SharePointSite'";
    }

    public static class SharePointSqlDataReaderConsts
    {
        public const string RecordsArchiveTableAlias = "ra";
    }
}
