/*
 * Writes SharePoint data-classification rows to SQL and reads SharePoint state-in-time data back
 * through the same connection. The writer adds an ObjectGuid column to the objects table and fills
 * it from each object's ObjectId. When replica tables are renamed and the upload mode is
 * ForceCompleteUpdate, it runs three stored procedures in a fixed order. Every read method builds
 * a new state-in-time reader on the writer's Connection, CancellationSource and configuration. The
 * accessor class at the bottom supplies the extra procedure names that both the writer and those
 * readers use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DDC.SharePointCoreCommon
{
    public class SharePointCommonDataClassificationSqlDataWriter : DataClassificationSqlDataWriter, ISharePointStateInTimeSqlDataReader
    {
        /// <summary>
        /// Kept with its SharePoint type so the extra procedure names can be read. The base
        /// constructor receives the same instance.
        /// </summary>
        private readonly SharePointCommonDataDiscoveryTableNamesAccessor _tableNamesAccessor;
        /// <summary>
        /// Used only when building the state-in-time reader in ReadSqlDataReader.
        /// </summary>
        private readonly int _databaseProductCode;

        public SharePointCommonDataClassificationSqlDataWriter(
            DataDiscoveryConfiguration configuration,
            IDataClassificationDatabaseCreator dcDatabaseCreator,
            IObjectsCountByClasses objectsCountByClasses,
            IDiscoveryScanWriter discoveryScanWriter,
            SharePointCommonDataDiscoveryTableNamesAccessor tableNamesAccessor,
            Guid supportedDataSourceType,
            IDdcSupportedMonitoringPlanItemTypes supportedMonitoringPlanItemTypes,
            IDcObjectTypesQueryBuilder dcObjectTypesQueryBuilder,
            IObjectsCountByClassesDataWriter objectsCountByClassesDataWriter,
            ILogWriter logWriter,
            int databaseProductCode) : base(
            configuration,
            dcDatabaseCreator,
            objectsCountByClasses,
            discoveryScanWriter,
            tableNamesAccessor,
            supportedDataSourceType,
            supportedMonitoringPlanItemTypes,
            dcObjectTypesQueryBuilder,
            objectsCountByClassesDataWriter,
            logWriter)
        {
            _tableNamesAccessor = tableNamesAccessor;
            _databaseProductCode = databaseProductCode;
        }

        /// <summary>
        /// Exposes the SharePoint-typed accessor. TableNamesAccessor from the base refers to the
        /// same object.
        /// </summary>
        public SharePointCommonDataDiscoveryTableNamesAccessor SharePointCommonTableNamesAccessor
        {
            get
            {
                return _tableNamesAccessor;
            }
        }

        private int GetDatabaseProductCode()
        {
            return _databaseProductCode;
        }

        /// <summary>
        /// Each of these four reads creates a fresh reader pair through ReadSqlDataReader. No
        /// reader state carries over between calls.
        /// </summary>
        public IEnumerable<SharePointSiteCollectionObject> ReadSiteCollections()
        {
            return ReadSqlDataReader().ReadSiteCollections();
        }

        public IList<SharePointSitParentObject> ReadSiteCollectionHierarchyTree(SharePointDataClassificationObject siteCollectionObject)
        {
            return ReadSqlDataReader().ReadSiteCollectionHierarchyTree(siteCollectionObject);
        }

        public IList<SharePointParentDependencyObject> ReadParentByObject(IEnumerable<SharePointDataClassificationObject> classificationObjects)
        {
            return ReadSqlDataReader().ReadParentByObject(classificationObjects);
        }

        public IList<SharePointSitPathObject> ReadObjectPath(IEnumerable<SharePointDataClassificationObject> classificationObject)
        {
            return ReadSqlDataReader().ReadObjectPath(classificationObject);
        }

        /// <summary>
        /// Passes the accessor's configured upload mode to OnUploadSitData. Because of this, SIT
        /// recalculation happens at replica-table renaming time.
        /// </summary>
        protected override void OnReplicaTablesRenaming()
        {
            OnUploadSitData(TableNamesAccessor.DataDiscoveryUpload);
        }

        protected override void OnUploadSitData(DataDiscoveryUploadMode dataDiscoveryUpload)
        {
            // Any mode other than ForceCompleteUpdate skips all recalculation.
            if (dataDiscoveryUpload != DataDiscoveryUploadMode.ForceCompleteUpdate)
            {
                // Do Nothing
                return;
            }

            //Update SIT

            OnUploadSitDataForForceCompleteUpdate();
        }

        /// <summary>
        /// Virtual, so a subclass can replace the recalculation sequence used for a forced complete
        /// update.
        /// </summary>
        protected virtual void OnUploadSitDataForForceCompleteUpdate()
        {
            // Only the first procedure gets the auditor id. It is built from the base accessor's
            // parameter name and value as an Int parameter.
            SqlParameter auditorIdSqlParameter = SqlCommandCreator.CreateParameter(TableNamesAccessor.StoredProcedureParameterAuditorIDName, SqlDbType.Int, TableNamesAccessor.StoredProcedureParameterAuditorID);
            // The procedures are issued in this order: referenced attributes, sensitive data, then
            // the GUID list. All three use the SqlCalculateRequiredAttributesCommandTimeout
            // setting.
            AsyncExecuteStoredProcedure(
                SharePointCommonTableNamesAccessor.SpCalculateReferencedAttributesName,
                Configuration.CoreConfiguration.MatchingSettings.SqlCalculateRequiredAttributesCommandTimeout,
                CancellationSource,
                auditorIdSqlParameter);
            AsyncExecuteStoredProcedure(
                SharePointCommonTableNamesAccessor.SpCalculateSensitiveDataName,
                Configuration.CoreConfiguration.MatchingSettings.SqlCalculateRequiredAttributesCommandTimeout,
                CancellationSource);

            //Update guid list in NA_SIT         
            AsyncExecuteStoredProcedure(
                SharePointCommonTableNamesAccessor.SpGetGuidsFromNaSit,
                Configuration.CoreConfiguration.MatchingSettings.SqlCalculateRequiredAttributesCommandTimeout,
                CancellationSource);
        }

        /// <summary>
        /// Wraps SqlCommandCreator with the writer's own Connection and LogWriter. When parameter
        /// is left null, the procedure is called without a parameter.
        /// </summary>
        protected void AsyncExecuteStoredProcedure(
            string procedureName,
            int commandTimeout,
            ICancellationSource cancellationSource,
            SqlParameter parameter = null)
        {
            SqlCommandCreator.AsyncExecuteStoredProcedure(
                Connection,
                procedureName,
                commandTimeout,
                cancellationSource,
                LogWriter,
                parameter);
        }

        /// <summary>
        /// Extends the base table schema with a nullable Guid column. InsertDataRow writes to that
        /// column by name, so it must be added here first.
        /// </summary>
        protected override DataTable CreateDataClassificationObjectsTable()
        {
            DataTable dataTable = base.CreateDataClassificationObjectsTable();

            DataColumn objectIdColumn = new DataColumn();
            objectIdColumn.DataType = typeof(Guid);
            objectIdColumn.ColumnName = SharePointDataClassificationColumnNames.ObjectGuid;

            dataTable.Columns.Add(objectIdColumn);
            return dataTable;
        }

        /// <summary>
        /// Lets the base fill the common columns, then sets ObjectGuid. The object is expected to
        /// be a SharePointDataClassificationObject.
        /// </summary>
        protected override DataRow InsertDataRow(DataTable dcObjectsTable, DataClassificationObject dataObject)
        {
            var spDataClassificationObject = dataObject as SharePointDataClassificationObject;
            DataRow dataRow = base.InsertDataRow(dcObjectsTable, dataObject);
            if (spDataClassificationObject.ObjectId.HasValue)
            {
                dataRow[SharePointDataClassificationColumnNames.ObjectGuid] = spDataClassificationObject.ObjectId;
            }
            else
            {
                // Logs at verbose level that the row has no unique id; the row is still inserted.
                LogWriter.TraceVerbose(
                    string.Format(
                        "{0}, LogRecordId:{1}, ReplicaDataDiscoveryScanId:{1} for object 'SIT' uploaded. Unique Id is absent",
                        ResourceStringDecoder.GetString(-211429038),
                        ResourceStringDecoder.GetString(-211429027),
                        dataObject.PageId));
                // DBNull stores SQL NULL, so rows without an ObjectId still upload.
                dataRow[SharePointDataClassificationColumnNames.ObjectGuid] = DBNull.Value;
            }

            return dataRow;
        }

        /// <summary>
        /// Wraps SharePointStateInTimeSqlDataReader in SharePointStateInTimeDataReader. The inner
        /// reader shares the writer's connection, cancellation source, product code and accessor.
        /// </summary>
        private SharePointStateInTimeDataReader ReadSqlDataReader()
        {
            return new SharePointStateInTimeDataReader(
                new SharePointStateInTimeSqlDataReader(
                    Configuration,
                    CancellationSource,
                    Connection,
                    LogWriter,
                    GetDatabaseProductCode(),
                    SharePointCommonTableNamesAccessor),
                Configuration);
        }
    }

    /// <summary>
    /// Adds six SharePoint stored-procedure names to the base set of table and procedure names. The
    /// writer and the state-in-time readers use them.
    /// </summary>
    public class SharePointCommonDataDiscoveryTableNamesAccessor : DataDiscoveryTableNamesAccessor
    {
        private readonly string _spCalculateSensitiveDataName;
        private readonly string _spCalculateReferencedAttributesName;
        /// <summary>
        /// The only one of the six names that is not readonly; SpGetGuidsFromNaSit can replace it
        /// after construction.
        /// </summary>
        private string _spGetGuidsFromNaSit;
        private readonly string _spGetParentForObjectListProcedureName;
        private readonly string _spGetObjectPathsProcedureName;
        private readonly string _spGetTreeForSiteCollection;

        public SharePointCommonDataDiscoveryTableNamesAccessor(
            string dcObjectsTableName,
            string dcReferencesTableName,
            string dcClassesTableName,
            string dcSourcesTableName,
            string monitoringPlansTableName,
            string monitoringPlanItemsTableName,
            string dcPropertiesTableName,
            string dcPropertyNamesTableName,
            string initBulkOperationProcedureName,
            string endBulkOperationProcedureName,
            string deleteHiddenDataProcedureName,
            string createReplicaTablesProcedureName,
            string switchReplicaTablesProcedureName,
            string renameMonitoringPlansProcedureName,
            string dataObjectsCountByClassesTableName,
            int    storedProcedureParameterAuditorId,
            string spCalculateSensitiveDataName,
            string spCalculateReferencedAttributesName,
            string spGetGuidsFromNaSit,
            string spGetParentForObjectListProcedureName,
            string spGetObjectPathsProcedureName,
            string spGetTreeForSiteCollection)
            : base(dcObjectsTableName,
                dcReferencesTableName,
                dcClassesTableName,
                dcSourcesTableName,
                monitoringPlansTableName,
                monitoringPlanItemsTableName,
                dcPropertiesTableName,
                dcPropertyNamesTableName,
                initBulkOperationProcedureName,
                endBulkOperationProcedureName,
                deleteHiddenDataProcedureName,
                createReplicaTablesProcedureName,
                switchReplicaTablesProcedureName,
                renameMonitoringPlansProcedureName,
                dataObjectsCountByClassesTableName,
                storedProcedureParameterAuditorId)
        {
            _spCalculateSensitiveDataName = spCalculateSensitiveDataName;
            _spCalculateReferencedAttributesName = spCalculateReferencedAttributesName;
            _spGetGuidsFromNaSit = spGetGuidsFromNaSit;
            _spGetParentForObjectListProcedureName = spGetParentForObjectListProcedureName;
            _spGetObjectPathsProcedureName = spGetObjectPathsProcedureName;
            _spGetTreeForSiteCollection = spGetTreeForSiteCollection;
        }

        public string SpCalculateSensitiveDataName
        {
            get
            {
                return _spCalculateSensitiveDataName;
            }
        }

        public string SpCalculateReferencedAttributesName
        {
            get
            {
                return _spCalculateReferencedAttributesName;
            }
        }

        /// <summary>
        /// The only name property with a setter, so its value can change after the writer has been
        /// built.
        /// </summary>
        public string SpGetGuidsFromNaSit
        {
            get
            {
                return _spGetGuidsFromNaSit;
            }
            set
            {
                _spGetGuidsFromNaSit = value;
            }
        }
        public string SpGetParentForObjectListProcedureName
        {
            get
            {
                return _spGetParentForObjectListProcedureName;
            }
        }
        public string SpGetTreeForSiteCollection
        {
            get
            {
                return _spGetTreeForSiteCollection;
            }
        }

        public string SpGetObjectPathsProcedureName
        {
            get
            {
                return _spGetObjectPathsProcedureName;
            }
        }
    }
}
