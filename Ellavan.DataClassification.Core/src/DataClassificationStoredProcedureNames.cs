/*
 * Collects, as constants, the names of the stored procedures the data classification code calls by
 * name, so every caller shares one spelling. The values are bare names with no schema or database
 * prefix, so SQL Server resolves them in the calling connection's current database and default
 * schema.
 */
namespace Ellavan.DataClassification.Core
{
    public static class DataClassificationStoredProcedureNames
    {
        public const string SpInitBulkOperationName = "sp_InitBulkOperation";

        public const string SpEndBulkOperationName = "sp_EndBulkOperation";

        public const string SpSwitchDataClassificationObjectsName = "sp_SwitchDataClassificationObjects";

        public const string SpDeleteHiddenDataClassificationObjectsName = "sp_DeleteHiddenDataClassificationObjects";

        public const string SpConfigureDatabaseSettings = "sp_ConfigureDatabaseSettings";

        public const string SpCreateReplicaTablesName = "sp_CreateReplicaTables";

        public const string SpSwitchReplicaTablesName = "sp_SwitchReplicaTables";

        public const string SpMergeObjectsCountByClassesName = "sp_MergeObjectsCountByClasses";

        public const string SpMergeClassesName = "sp_Merge_Classes";

        public const string SpCalculateRequiredAttributesName = "sp_CalculateRequiredAttributes";

        public const string SpShrinkDatabaseName = "sp_ShrinkFile";

        public const string SpRenameMonitoringPlansName = "sp_RenameMonitoringPlans";
    }
}
