/*
 * Adds the ObjectID column name to the inherited SQL record field names.
 */
using Ellavan.DataClassification.Core;

namespace Ellavan.DDC.SharePointCoreCommon
{
    public class SharePointDataObjectsSqlDataRecordFields : DataObjectsSqlDataRecordFields
    {
        public const string SqlObjectIdField = "ObjectID";
    }
}
