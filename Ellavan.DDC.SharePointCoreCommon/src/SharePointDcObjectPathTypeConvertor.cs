/*
 * Formats a raw type and a page URL as two quoted SQL literals, 'dbType', 'url'. The type is
 * mapped through the query builder, and single quotes in the URL are doubled.
 */
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;

namespace Ellavan.DDC.SharePointCoreCommon
{
    public class SharePointDcObjectPathTypeConvertor
    {
        public static string ConvertTo(IDcObjectTypesQueryBuilder objectTypesQueryBuilder,
            DataClassificationObject dataObject)
        {
            return SharePointDcObjectPathTypeConvertor.ConvertTo(objectTypesQueryBuilder,
                dataObject.PageUrl, dataObject.RawType);
        }

        public static string ConvertTo(IDcObjectTypesQueryBuilder objectTypesQueryBuilder,
            string pageUrl, int rawType)
        {
            const string PATH = "'{0}', '{1}'";
            return string.Format(PATH, objectTypesQueryBuilder.ConvertRawTypeToDbRawType(rawType),
                SharePointDcObjectPathTypeConvertor.quoteLiteral(pageUrl));
        }

        /// <summary>
        /// For example, a'b becomes a''b. A null value stays null, which string.Format writes as
        /// nothing, giving ''.
        /// </summary>
        private static string quoteLiteral(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
