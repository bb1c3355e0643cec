using Ellavan.DataClassification;

namespace Ellavan.DDC.SharePointCoreCommon
{
    /// <summary>
    /// The level key of each SharePoint object kind (written from its callers: the record
    /// convertor and the API reader key each object by its kind, the folder classifications reader
    /// counts by the level of site collection, site and list). As the file servers' path depth
    /// (server 1, share 2, top folder 3), a site collection is 1, a site 2, a list 3 and anything
    /// below a list 4.
    /// </summary>
    public static class ClassificationKeys
    {
        public static int GetLevel(DataObjectType type)
        {
            switch (type)
            {
                case DataObjectType.SiteCollection:
                    return 1;
                case DataObjectType.Site:
                    return 2;
                case DataObjectType.List:
                    return 3;
                default:
                    return 4;
            }
        }

        public static void Apply(DataClassificationObject dcObject)
        {
            dcObject.IndentLevel = GetLevel(SharePointDcObjectTypesQueryBuilder.ConvertTo(dcObject.RawType));
        }

        public static void SetLastModified(SharePointDataClassificationObject dcObject)
        {
            Apply(dcObject);
        }
    }
}
