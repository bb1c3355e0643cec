using System.Collections.Generic;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// The DataObjects columns that DataRecordConvertor reads (DataObjectsColumns), joined into the
    /// select list of the page and object readers.
    /// </summary>
    public class DataObjectsSqlDataRecordFields : IDataObjectsSqlDataRecordFields
    {
        /// <summary>
        /// Columns of the state-in-time records archive that the SharePoint readers read.
        /// </summary>
        public const string SqlObjectPathField = DataClassificationTableNames.DCObjectPathColumnName;
        public const string SqlRecordsMonitoringPlanId = "MonitoringPlanId";
        public const string SqlRecordsArchiveObjectIdFieldName = "ObjectGuid";
        public const string SqlRecordsArchiveParentIdFieldName = "ParentGuid";
        public const string SqlRecordsArchiveItemTypeFieldName = "ItemType";

        private readonly HashSet<string> sqlFields = new HashSet<string>
        {
            DataObjectsColumns.PageId,
            DataObjectsColumns.ParentPageId,
            DataObjectsColumns.SourcePageId,
            DataObjectsColumns.Url,
            DataObjectsColumns.Status,
            DataObjectsColumns.ClassifyDateTime,
            DataObjectsColumns.Type
        };

        public HashSet<string> SqlFields => this.sqlFields;

        public string ConvertTo()
        {
            return string.Join(", ", this.sqlFields);
        }
    }
}
