namespace Ellavan.DDC.SharePointCoreCommon
{
    /// <summary>
    /// The column the SharePoint writer adds to the uploaded objects table for each object's
    /// unique id (written from SharePointCommonDataClassificationSqlDataWriter).
    /// </summary>
    public static class SharePointDataClassificationColumnNames
    {
        public const string ObjectGuid = "ObjectGuid";
    }

    /// <summary>
    /// The unique id column as the record convertor reads it back (written from
    /// SharePointDataRecordConvertor): the one the writer fills.
    /// </summary>
    public static class OrphanedDcObjectsQueryBuilder
    {
        public const string OBJECT_ID = SharePointDataClassificationColumnNames.ObjectGuid;
    }
}
