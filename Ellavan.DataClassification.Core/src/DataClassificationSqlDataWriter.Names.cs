namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// The names the writer's queries and stored procedure calls are built from.
    /// </summary>
    public abstract partial class DataClassificationSqlDataWriter
    {
        private const string InsertDataClassesQueryPrefix = "INSERT INTO ";

        /// <summary>
        /// {0} takes the VALUES list that InsertClasses builds.
        /// </summary>
        private const string InsertDataClassesQuerySuffix =
            " (" + DataClassificationTableNames.DCRClassIDColumnName + ", " + DataClassificationTableNames.DCSourcesNameColumnName + ") VALUES {0}";

        private const string DeleteDataClassesQueryPrefix = "DELETE FROM ";

        private const string BulkModeParameterName = "BulkMode";

        private string DataDiscoveryClassificationDatabaseName => DataClassificationDatabaseConstants.DatabaseName;
    }

    /// <summary>
    /// Column names of the data objects table as the bulk copy maps them (source and target alike).
    /// </summary>
    internal static class DataClassificationObjectDataTableColumn
    {
        public const string DataObjectID = DataClassificationTableNames.DCObjectIdColumnName;
        public const string URL = DataClassificationTableNames.DCObjectPathColumnName;
        public const string Type = DataClassificationTableNames.DCTypeColumnName;
        public const string IndentLevel = DataClassificationTableNames.DCIndentColumnName;
        public const string UploadPhase = DataClassificationTableNames.DCHiddenColumnName;
        public const string SourcePageID = DataClassificationTableNames.DCSourceIDColumnName;
        public const string MonitoringPlanID = "MonitoringPlanID";
        public const string UniqueItemID = DataClassificationTableNames.DCItemIDColumnName;
    }

    /// <summary>
    /// Column names of the object-to-class references table as the bulk copy maps them.
    /// </summary>
    internal static class DataObjectClassificationTableColumn
    {
        public const string DataClassID = DataClassificationTableNames.DCRClassIDColumnName;
        public const string DataObjectID = DataClassificationTableNames.DCRObjectIDColumnName;
        public const string UploadPhase = DataClassificationTableNames.DCRHiddenColumnName;
    }

    internal static class SqlCommandBuilderExtensions
    {
        /// <summary>
        /// Separates the rows of a VALUES list.
        /// </summary>
        public const string Separator = ", ";
    }
}
