/*
 * Names the tables and columns of the data classification database as constants, grouped by table
 * in regions, so SQL built elsewhere uses one spelling per name. Several literals repeat across
 * tables (ObjectID, Hidden, Name, Level, ID, Type, ItemID, ClassID, SourceID), so each constant
 * belongs only to the table of its own region. The last two constants sit outside any region.
 */
namespace Ellavan.DataClassification.Core
{
    public static class DataClassificationTableNames
    {
        #region DataClassificationClasses table

        public const string DataClassificationClassesTableName = "DataClassificationClasses";

        #endregion DataClassificationClasses table

        #region DataClassificationObjects table

        public const string DataClassificationObjectsTableName = "DataClassificationObjects";

        /// <summary>
        /// Same literal as DCRObjectIDColumnName below; changing one constant does not change the
        /// other.
        /// </summary>
        public const string DCObjectIdColumnName = "ObjectID";
        public const string DCObjectPathColumnName = "ObjectPath";

        public const string DCHiddenColumnName = "Hidden";

        #endregion DataClassificationObjects table

        #region DataClassificationReferences table

        public const string DataClassificationReferencesTableName = "DataClassificationReferences";

        public const string DCRClassIDColumnName = "ClassID";
        public const string DCRObjectIDColumnName = "ObjectID";
        public const string DCRHiddenColumnName = "Hidden";
        public const string DCTypeColumnName = "Type";
        /// <summary>
        /// Its value is Level, the same column name that ObjectsCountLevelColumn uses in the counts
        /// table.
        /// </summary>
        public const string DCIndentColumnName = "Level";
        public const string DCSourceIDColumnName = "SourceID";
        /// <summary>
        /// SHA_KEY is the column that TempShaKeysTableSqlQueries copies from
        /// DataClassificationReferences into the temporary SHA key table, filtered by ObjectID.
        /// </summary>
        public const string DCShaKeyColumnName = "SHA_KEY";
        public const string DCShaParentKeyColumnName = "SHA_PARENT_KEY";
        /// <summary>
        /// Same literal as DCMonitoringPlanItemsIDAliasColumn and as the identity column of the
        /// temporary SHA key table.
        /// </summary>
        public const string DCItemIDColumnName = "ItemID";

        #endregion DataClassificationReferences table

        #region DataClassificationSources table

        public const string DataClassificationSourcesTableName = "DataClassificationSources";

        public const string DCSourcesIDColumnName = "ID";
        public const string DCSourcesNameColumnName = "Name";

        #endregion DataClassificationSources table

        #region DataObjectsCountByClassesTableName table

        public const string DataClassificationObjectsCountByClassesTableName = "DataClassificationObjectsCountByClasses";

        /// <summary>
        /// Columns of the counts table; Name, Level, ClassID and SourceID reuse literals from other
        /// tables.
        /// </summary>
        public const string ObjectsCountNameColumn = "Name";
        public const string ObjectsCountLevelColumn = "Level";
        public const string ObjectsCountClassIDColumn = "ClassID";
        public const string ObjectsCountObjectsCountColumn = "ObjectsCount";
        public const string ObjectsCountSourceIDColumn = "SourceID";

        #endregion DataObjectsCountByClassesTableName table

        #region DataClassificationProperties table

        public const string DataClassificationPropertiesTableName = "DataClassificationProperties";

        public const string DCPropertiesValueColumnName = "Value";

        #endregion DataClassificationProperties table

        #region DataClassificationPropertyNames table

        public const string DataClassificationPropertyNamesTableName = "DataClassificationPropertyNames";

        public const string DCPropertyNamesNameColumnName = "Name";

        #endregion DataClassificationPropertyNames table

        #region DataClassificationMonitoringPlansTable table

        public const string DCMonitoringPlansTableName = "DataClassificationMonitoringPlans";

        public const string DCMonitoringPlansIDColumn = "ID";
        public const string DCMonitoringPlansNameColumn = "Name";
        public const string DCMonitoringPlansDatabaseColumn = "DBName";
        public const string DCMonitoringPlansSqlServerColumn = "ServerName";
        public const string DCMonitoringPlansGuidColumn = "ManagedObjectUId";

        #endregion DataClassificationMonitoringPlansTable columns

        #region DataClassificationMonitoringPlanItems table

        /// <summary>
        /// The table literal is DataClassificationItems; search SQL by this value, not by the
        /// constant name.
        /// </summary>
        public const string DCMonitoringPlanItemsTableName = "DataClassificationItems";

        public const string DCMonitoringPlanItemsIDColumn = "ID";
        public const string DCMonitoringPlanItemsNameColumn = "ItemName";
        public const string DCMonitoringPlanItemMPIDColumn = "MonitoringPlanID";
        public const string DCMonitoringPlanItemsTypeColumn = "Type";
        public const string DCMonitoringPlanItemsIDAliasColumn = "ItemID";

        #endregion DataClassificationMonitoringPlanItems table

        /// <summary>
        /// Lies outside every region, like the parameter name below.
        /// </summary>
        public const string DataClassificationDBVersionTableName = "DBVersion";

        /// <summary>
        /// Parameter name without an @ prefix; IDataDiscoveryTableNamesAccessor exposes both a name
        /// and an integer value for this parameter.
        /// </summary>
        public const string StoredProcedureParameterAuditorID = "AuditorID";
    }
}
