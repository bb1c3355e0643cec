/*
 * Holds fixed string names used by the data classification code: two database names, several
 * transaction names, and the names of two session-local temporary tables.
 */
namespace Ellavan.DataClassification.Core
{
    public static class DataClassificationDatabaseConstants
    {
        public const string DatabaseName = "Ellavan_CategoriesDB";

        public const string SitDatabaseName = "Ellavan_CommonDB";

        public const string BulkCopyTransactionName = "Ellavan_Auditor_DC";

        public const string DDCTempPagesTransactionName = "NA_DDC_TempPages";

        public const string DDCTempPagesTableName = "#DataClassificationTempPages";

        /// <summary>
        /// Must stay equal to the table name written into the TempShaKeysTableSqlQueries texts,
        /// which do not use this constant.
        /// </summary>
        public const string DDCTempShaKeysTableName = "#DataClassificationTempShaKeys";

        public const string DDCTempShaKeysTransactionName = "NA_DDC_TempShaKeys";
        public const string DDCMergeCategoriesTransactionName = "NA_DDC_MergeCategories";
    }
}
