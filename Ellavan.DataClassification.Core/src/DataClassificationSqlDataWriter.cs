/*
 * Writes data-classification results into a SQL Server database over one connection that Open
 * creates. Open resets cancellation, has the database creator create or update the database, opens
 * the connection, reads the starting data-object index, and builds the categories and
 * monitoring-plan updaters that later calls rely on. A scan is bracketed by BeginBulkCopy and
 * EndBulkCopy, which call stored procedures; in a forced complete update they also create replica
 * tables first and switch them in at the end. Data objects and their class links are staged in
 * DataTables and sent through a retrying bulk-copy writer, while classes, properties, filters and
 * counts are replaced with delete-then-insert commands. Subclasses adjust row layout,
 * replica-switch hooks and several update steps through virtual members.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification.Interfaces;
using Ellavan.Utilities;

using SearchDS = Ellavan.DataClassification.Database.SearchResultsDataSets;

namespace Ellavan.DataClassification.Core
{
    public abstract partial class DataClassificationSqlDataWriter : IDataClassificationWriter, IDisposable
    {
        /// <summary>
        /// Settings for the whole writer; CoreConfiguration.MatchingSettings supplies every command
        /// timeout used here and the batch size for reading nested-object categories.
        /// </summary>
        private DataDiscoveryConfiguration configuration;
        private readonly IDcObjectTypesQueryBuilder dcObjectTypesQueryBuilder;
        /// <summary>
        /// Null until Open assigns it; every SQL helper below hands it straight to
        /// SqlCommandCreator or the bulk writer, so those calls depend on Open having run first.
        /// </summary>
        private SqlConnection connection;
        private readonly ILogWriter logWriter;

        /// <summary>
        /// One source shared with every updater and reader this writer creates; Cancel signals it
        /// and Open resets it, so a cancelled session can be reopened.
        /// </summary>
        protected readonly ICancellationSource CancellationSource = new CancellationSource();

        private IDataDiscoveryTableNamesAccessor tableNamesAccessor;
        private IDataClassificationDatabaseCreator dataClassificationDatabaseCreator;
        private IObjectsCountByClassesDataWriter objectsCountByClassesDataWriter;
        private IObjectsCountByClasses objectsCountByClasses;
        private IDiscoveryScanWriter discoveryScanWriter;
        private DiscoveryScanWriterQueryBuilder discoveryScanWriterQueryBuilder;
        /// <summary>
        /// Every bulk copy in this class goes through this writer, which wraps a plain
        /// SqlBulkCopyDataWriter; Cancel also cancels it directly.
        /// </summary>
        private FailedRetrySqlBulkCopyDataWriter failedBulkCopyDataWriter;
        private readonly Guid supportedDataSourceType;
        private readonly IDdcSupportedMonitoringPlanItemTypes supportedMonitoringPlanItemTypes;
        /// <summary>
        /// Created in Open against the opened connection, so InsertFilters and HasDeletedSources
        /// need Open to have run.
        /// </summary>
        private DataDiscoveryCategoriesSourcesUpdater categoriesUpdater;
        /// <summary>
        /// Also created in Open; the monitoring-plan insert, update and comparison methods need
        /// Open to have run.
        /// </summary>
        private DataDiscoveryMonitoringPlansUpdater monitoringPlansUpdater;
        /// <summary>
        /// Running offset added to each data object's Index before it is written; Open seeds it
        /// from ReadLastDataObjectIndex and each InsertBatch advances it.
        /// </summary>
        private long lastDataObjectIndex;
        /// <summary>
        /// ReadDatabaseVersion unboxes the single scalar this returns straight to int.
        /// </summary>
        private readonly string databaseVersionQuery = "SELECT [DatabaseVersion] FROM [dd_admin_Common];";

        protected DataClassificationSqlDataWriter(
            DataDiscoveryConfiguration configuration,
            IDataClassificationDatabaseCreator dcDatabaseCreator,
            IObjectsCountByClasses objectsCountByClasses,
            IDiscoveryScanWriter discoveryScanWriter,
            IDataDiscoveryTableNamesAccessor tableNamesAccessor,
            Guid supportedDataSourceType,
            IDdcSupportedMonitoringPlanItemTypes supportedMonitoringPlanItemTypes,
            IDcObjectTypesQueryBuilder dcObjectTypesQueryBuilder,
            IObjectsCountByClassesDataWriter objectsCountByClassesDataWriter,
            ILogWriter logWriter)
        {
            Configuration = configuration;
            this.dataClassificationDatabaseCreator = dcDatabaseCreator;
            this.objectsCountByClasses = objectsCountByClasses;
            this.discoveryScanWriter = discoveryScanWriter;
            // The query builder reads the same table-names accessor that TableNamesAccessor
            // exposes, so its delete and insert queries target the same tables.
            discoveryScanWriterQueryBuilder = new DiscoveryScanWriterQueryBuilder(tableNamesAccessor);
            // The retrying writer gets the core configuration and log writer, and so does the
            // plain bulk writer it wraps.
            failedBulkCopyDataWriter = new FailedRetrySqlBulkCopyDataWriter(
                Configuration.CoreConfiguration,
                new SqlBulkCopyDataWriter(Configuration.CoreConfiguration, logWriter),
                logWriter);

            this.objectsCountByClassesDataWriter = objectsCountByClassesDataWriter;
            TableNamesAccessor = tableNamesAccessor;

            this.supportedDataSourceType = supportedDataSourceType;
            this.supportedMonitoringPlanItemTypes = supportedMonitoringPlanItemTypes;

            this.dcObjectTypesQueryBuilder = dcObjectTypesQueryBuilder;
            this.logWriter = logWriter;
        }

        protected DataDiscoveryConfiguration Configuration
        {
            get { return configuration; }
            set { configuration = value; }
        }

        protected IDcObjectTypesQueryBuilder DcObjectTypesQueryBuilder
        {
            get { return dcObjectTypesQueryBuilder; }
        }

        /// <summary>
        /// Subclasses get the same connection the private helpers use, which is the one Dispose
        /// closes.
        /// </summary>
        protected SqlConnection Connection
        {
            get { return connection; }
            set { connection = value; }
        }

        protected ILogWriter LogWriter
        {
            get { return logWriter; }
        }

        protected IDataDiscoveryTableNamesAccessor TableNamesAccessor
        {
            get { return tableNamesAccessor; }
            set { tableNamesAccessor = value; }
        }

        /// <summary>
        /// InsertClasses passes the result to string.Format with the joined value list as its only
        /// argument.
        /// </summary>
        private string GetInsertDataClassesQuery()
        {
            return InsertDataClassesQueryPrefix + TableNamesAccessor.DataObjectClassesTableName + InsertDataClassesQuerySuffix;
        }

        private string GetDeleteDataClassesQuery()
        {
            return DeleteDataClassesQueryPrefix + TableNamesAccessor.DataObjectClassesTableName;
        }

        /// <summary>
        /// Replaces the stored classes: every row of the classes table is deleted, then the input
        /// is written in batches of 1000, one command per batch. For 2500 classes that is three
        /// commands of 1000, 1000 and 500 tuples; an empty input leaves the table empty.
        /// </summary>
        public void Insert(IEnumerable<DataClassificationClass> dcClasses)
        {
            var deleteQuery = GetDeleteDataClassesQuery();

            DeleteData(deleteQuery);

            IEnumerable<DataClassificationClass> currentClasses = null;
            foreach (var nextClasses in dcClasses.Batch(1000))
            {
                currentClasses = nextClasses;
                InsertClasses(currentClasses);
            }
        }

        /// <summary>
        /// Pairs with EndBulkCopy; InitializeBulkCopy holds the steps.
        /// </summary>
        public void BeginBulkCopy()
        {
            this.InitializeBulkCopy();
        }

        public void EndBulkCopy()
        {
            this.FinalizeBulkCopy();
        }

        public void DeleteHiddenRecords()
        {
            this.DeleteHiddenDataObjectRecords();
        }

        /// <summary>
        /// Signals the shared source seen by the updaters and readers, then cancels the bulk-copy
        /// writer, which is not tied to that source.
        /// </summary>
        public void Cancel()
        {
            CancellationSource.Cancel();
            failedBulkCopyDataWriter.Cancel();
        }

        public void InsertFilters(IEnumerable<DataClassificationObject> dataSources)
        {
            InsertDataSources(dataSources);
        }

        /// <summary>
        /// The counts table is cleared with the delete query supplied by
        /// objectsCountByClassesDataWriter, the same writer turns objectsCountByClasses into one
        /// DataTable, and that table is bulk-copied on the current connection.
        /// </summary>
        public void InsertObjectsCountByClasses()
        {
            LogWriter.TraceInformation("Insert statistics for data classes");

            DeleteData(objectsCountByClassesDataWriter.DeleteQuery());

            var countDataTable = objectsCountByClassesDataWriter.Insert(objectsCountByClasses);
            failedBulkCopyDataWriter.InsertBulkCopy(Connection, new[] { countDataTable });
        }

        public void UpdateObjectsCountByClasses(UpdateObjectsCountAction action, int rowsPerBatch)
        {
            OnUpdateObjectsCountByClasses(action, rowsPerBatch);
        }

        /// <summary>
        /// No-op in the base; subclasses supply the batched update.
        /// </summary>
        protected virtual void OnUpdateObjectsCountByClasses(UpdateObjectsCountAction action, int rowsPerBatch)
        {
        }

        /// <summary>
        /// All delete queries run before any insert, so every table is emptied before new property
        /// rows arrive; the insert queries are built from discoveryScanWriter.
        /// </summary>
        public void InsertProperties()
        {
            foreach (var query in discoveryScanWriterQueryBuilder.DeleteQueries())
            {
                this.DeleteData(query);
            }

            foreach (var query in discoveryScanWriterQueryBuilder.InsertQueries(discoveryScanWriter))
            {
                InsertDataUnsafe(query);
            }
        }

        /// <summary>
        /// No-op in the base; the same holds for UpdateToDelete and UpdateNestedCategories below.
        /// </summary>
        public virtual void Update(HashSet<DataClassificationPathCache> newDataObjects)
        {
        }

        public virtual void UpdateToDelete(HashSet<DataClassificationPathCache> newDataObjects)
        {
        }

        public virtual void UpdateNestedCategories(HashSet<DataClassificationPathCache> newDataObjects)
        {
        }

        /// <summary>
        /// A new classes updater is built on each call over the current connection and shared
        /// cancellation source; unlike Insert, this does not delete the table first.
        /// </summary>
        public void Update(IEnumerable<DataClassificationClass> dcClasses)
        {
            var classWriter = new DataDiscoveryClassesUpdater(Configuration, CancellationSource, connection, logWriter);
            classWriter.UpdateClasses(dcClasses);
        }

        /// <summary>
        /// True when some PageUrl already stored by the categories updater is missing from the
        /// given sources. Stored {a, b} against new {a, c} leaves b, so the result is true; URLs
        /// that appear only in the new set do not count. Except compares with default string
        /// equality, which is case-sensitive.
        /// </summary>
        public bool HasDeletedSources(IEnumerable<DataClassificationObject> dataSources)
        {
            var currentItems = this.categoriesUpdater.Read();

            var currentSources = currentItems.Select(it => it.PageUrl);
            var newSources = dataSources.Select(it => it.PageUrl);

            return currentSources.Except(newSources).Any();
        }

        /// <summary>
        /// Replaces the stored plans: the updater deletes them all, then inserts the given ones.
        /// </summary>
        public void Insert(IEnumerable<MonitoringPlan> monitoringPlans)
        {
            logWriter.TraceInformation("Insert Monitoring Plans into database");
            this.monitoringPlansUpdater.Delete();
            this.monitoringPlansUpdater.Insert(monitoringPlans);
        }

        public void Update(IEnumerable<MonitoringPlan> monitoringPlans)
        {
            this.monitoringPlansUpdater.Update(monitoringPlans);
        }

        /// <summary>
        /// Returns the comparer's answer as an upload mode rather than a bool; stored plans are
        /// passed first and the given plans second.
        /// </summary>
        public DataDiscoveryUploadMode HasNewMonitoringPlans(IEnumerable<MonitoringPlan> monitoringPlans)
        {
            var monitoringPlanItemsEqualityComparer = new MonitoringPlanItemsEqualityComparer(logWriter);
            var currentMonitoringPlans = this.monitoringPlansUpdater.Read();
            return monitoringPlanItemsEqualityComparer.Equals(currentMonitoringPlans, monitoringPlans);
        }

        public void UploadSitData(DataDiscoveryUploadMode dataDiscoveryUpload)
        {
            this.OnUploadSitData(dataDiscoveryUpload);
        }

        protected virtual void OnUploadSitData(DataDiscoveryUploadMode dataDiscoveryUpload)
        {
        }

        /// <summary>
        /// ExecuteScalar returns a boxed value and the cast unboxes it, so the column must hold an
        /// int; a null or DBNull result cannot be unboxed and throws.
        /// </summary>
        public int ReadDatabaseVersion()
        {
            int version;
            using (var command = new SqlCommandCreator())
            {
                version =
                    (int)
                    command
                        .Create(Connection, databaseVersionQuery,
                            this.Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout)
                        .ExecuteScalar();
            }

            return version;
        }

        /// <summary>
        /// Row count of the data-objects table, read by ReadLastDataObjectIndex.
        /// </summary>
        private string GetCheckTemporadaryDataObjectTableQuery()
        {
            return "SELECT COUNT(*) FROM " + TableNamesAccessor.DataObjectsTableName;
        }

        /// <summary>
        /// Each class becomes "(ClassId, name)", with the name passed through
        /// SqlUnicodeConvertor.ConvertTo, and the tuples are joined with
        /// SqlCommandBuilderExtensions.Separator. A batch of 1000 classes therefore becomes a
        /// single command carrying 1000 tuples.
        /// </summary>
        private void InsertClasses(IEnumerable<DataClassificationClass> x)
        {
            string values = string.Join(SqlCommandBuilderExtensions.Separator,
                x.Select(i => string.Format("({0}, {1})", i.ClassId, SqlUnicodeConvertor.ConvertTo(i.Name))).ToArray());

            string query = string.Format(GetInsertDataClassesQuery(), values);

            using (var command = new SqlCommandCreator())
            {
                command
                    .Create(Connection, query,
                        this.Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout)
                    .ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Filters are replaced: the categories updater deletes the stored ones first, then inserts
        /// the new ones in batches of 1000.
        /// </summary>
        private void InsertDataSources(IEnumerable<DataClassificationObject> x)
        {
            LogWriter.TraceInformation("Insert data");

            this.categoriesUpdater.Delete();

            foreach (var nextObjects in x.Batch(1000))
            {
                this.categoriesUpdater.Insert(nextObjects);
            }
        }

        /// <summary>
        /// Runs one non-query with the standard timeout; used for every delete statement in this
        /// class.
        /// </summary>
        private void DeleteData(string deleteQuery)
        {
            using (var cmd = new SqlCommandCreator())
            {
                cmd.Create(connection, deleteQuery,
                    this.Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A null or empty query is skipped, so a builder may return blank entries without a
        /// command being sent.
        /// </summary>
        private void InsertDataUnsafe(string insertQuery)
        {
            if (string.IsNullOrEmpty(insertQuery))
            {
                return;
            }

            using (var cmd = new SqlCommandCreator())
            {
                cmd.Create(connection, insertQuery,
                    this.Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Values travel as the query's own SqlParameters attached to the command, not as text
        /// joined into the statement.
        /// </summary>
        private void InsertDataUnsafe(DiscoveryScanWriterQuery insertQuery)
        {
            using (var cmd = new SqlCommandCreator())
            {
                var command = cmd.Create(connection, insertQuery.Text,
                    this.Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout);
                command.Parameters.AddRange(insertQuery.Parameters);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Shifts each object's Index by the running offset, then sets the offset to the highest
        /// shifted Index. With offset 500, a batch indexed 1..3 becomes 501..503 and the offset
        /// becomes 503; a following batch indexed 1..2 becomes 504..505. ToList makes the shift and
        /// Max see the same objects, and those objects are the caller's, so the caller reads the
        /// new indices. Max throws on an empty list, which InsertBatch prevents by returning early.
        /// </summary>
        private void UpdateLastDataObjectIndex(IEnumerable<DataClassificationObject> dataObjects)
        {
            dataObjects = dataObjects.ToList();
            var lastIndex = lastDataObjectIndex;
            foreach (var dcObject in dataObjects)
            {
                dcObject.Index += lastIndex;
            }
            lastDataObjectIndex = dataObjects.Max(l => l.Index);
        }

        /// <summary>
        /// Outside the two modes that start at zero, new IDs continue after the table's row count:
        /// with 200 existing rows the offset is 200, so an object with Index 1 is written with ID
        /// 201.
        /// </summary>
        private long ReadLastDataObjectIndex()
        {
            object value = null;
            long result = 0;

            // A complete upload or none starts numbering from zero; only other modes continue
            // from the row count of the existing objects table.
            if (this.TableNamesAccessor.DataDiscoveryUpload == DataDiscoveryUploadMode.ForceCompleteUpdate || this.TableNamesAccessor.DataDiscoveryUpload == DataDiscoveryUploadMode.NoNeedUpdate)
                return result;

            using (var cmd = new SqlCommandCreator())
            {
                var query = this.GetCheckTemporadaryDataObjectTableQuery();
                value = cmd.Create(connection, query,
                    this.Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout).ExecuteScalar();
            }

            // COUNT(*) returns a value boxed as int in SQL Server, so it is converted to long
            // rather than unboxed.
            if (value != DBNull.Value)
            {
                result = Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }

            return result;
        }

        /// <summary>
        /// Writes one batch of objects and their class links. The sequence is materialised once,
        /// and an empty batch returns before the offset or the database is touched. Renumbering has
        /// to come before both tables are filled, because each table takes its DataObjectID from
        /// Index. Both tables are fresh, and one bulk call sends the objects table followed by the
        /// class-link table.
        /// </summary>
        public void InsertBatch(IEnumerable<DataClassificationObject> dataObjects)
        {

            dataObjects = dataObjects.ToList();
            if (!dataObjects.Any())
            {
                return;
            }

            UpdateLastDataObjectIndex(dataObjects);

            var table = CreateDataClassificationObjectsTable();
            var classTable = CreateObjectClassificationsTable();

            LogWriter.TraceInformation("Populate tables");
            using (new TimeDiagnostic(LogWriter))
            {
                PopulateDataClassificationObjects(table, dataObjects);
            }

            PopulateClassifications(classTable, dataObjects);

            InsertBulkDataIntoDatabase(new[] { table, classTable });
        }

        /// <summary>
        /// Unlike InsertBatch, this does not renumber or write object rows; only classification
        /// rows are saved, after the stored categories of the nested objects are read.
        /// </summary>
        public void InsertClassificationsOfNestedObjects(IEnumerable<DataClassificationObject> dataObjects)
        {
            SaveClassifications(dataObjects);
        }

        public void InsertClassificationsOfNestedObjects(IEnumerable<DataClassificationObject> dataObjects, HashSet<DataClassificationPathCache> newDataObjects)
        {
            this.InternalInsertClassificationsOfNestedObjects(dataObjects, newDataObjects);
        }

        /// <summary>
        /// The list is replaced with what ReadNestedObjectsCategories returns, so rows are written
        /// for the objects that reader yields, not for the input objects as passed.
        /// </summary>
        private void SaveClassifications(IEnumerable<DataClassificationObject> dataObjects)
        {
            dataObjects = dataObjects.ToList();
            if (!dataObjects.Any())
            {
                return;
            }

            LogWriter.TraceInformation("Read nested objects categories");
            using (new TimeDiagnostic(LogWriter))
            {
                dataObjects = ReadNestedObjectsCategories(dataObjects);
            }

            LogWriter.TraceInformation("Populate tables");
            using (new TimeDiagnostic(LogWriter))
            {
                var classificationTable = CreateObjectClassificationsTable();
                SaveClassifications(classificationTable, dataObjects);
            }
        }

        /// <summary>
        /// Base behaviour ignores newDataObjects; subclasses can use it.
        /// </summary>
        protected virtual void InternalInsertClassificationsOfNestedObjects(IEnumerable<DataClassificationObject> dataObjects, HashSet<DataClassificationPathCache> newDataObjects)
        {
            SaveClassifications(dataObjects);
        }

        /// <summary>
        /// Clears and refills the given table, then bulk-copies it on its own.
        /// </summary>
        private void SaveClassifications(DataTable table, IEnumerable<DataClassificationObject> dataObjects)
        {
            PopulateClassifications(table, dataObjects);
            InsertBulkDataIntoDatabase(new[] { table });
        }

        /// <summary>
        /// Splits the objects into batches of ClassesBatch and reads each batch separately, keeping
        /// results in batch order. Each batch is turned into an array so that Count and the reader
        /// work on the same materialised items. An empty input returns an empty array and sends no
        /// query.
        /// </summary>
        private IEnumerable<DataClassificationObject> ReadNestedObjectsCategories(IEnumerable<DataClassificationObject> dataObjects)
        {
            dataObjects = dataObjects.ToList();
            if (!dataObjects.Any())
            {
                return new DataClassificationObject[0];
            }

            var result = new List<DataClassificationObject>();
            var batches = dataObjects.Batch(Configuration.CoreConfiguration.MatchingSettings.ClassesBatch).Select(l => l.ToArray());
            foreach (var batch in batches)
            {
                LogWriter.TraceInformation(string.Format("Read nested objects categories for {0} objects", batch.Count()));
                using (new TimeDiagnostic(LogWriter))
                {
                    result.AddRange(ReadNestedObjectsCategoriesBatch(batch));
                }
            }
            return result;
        }

        /// <summary>
        /// Each batch gets a new reader that shares this writer's connection, cancellation source,
        /// table names and type query builder.
        /// </summary>
        private IEnumerable<DataClassificationObject> ReadNestedObjectsCategoriesBatch(IEnumerable<DataClassificationObject> dataObjects)
        {
            var dataSourcesReader = new DataDiscoveryNestedObjectsCategoriesReader(
                Configuration,
                CancellationSource,
                connection,
                this.TableNamesAccessor,
                this.LogWriter,
                this.DcObjectTypesQueryBuilder);
            var result = dataSourcesReader.ReadCategories(dataObjects);
            return result;
        }

        /// <summary>
        /// The left object takes the right object's Index, and then both are passed to
        /// UnionDataClassifications.Except.
        /// </summary>
        private void MergeDataClassifications(DataClassificationObject l, DataClassificationObject r)
        {
            l.Index = r.Index;
            UnionDataClassifications.Except(l, r);
        }

        /// <summary>
        /// Replica tables are created only in a forced complete update and before the init
        /// procedure; the init procedure runs in every mode.
        /// </summary>
        private void InitializeBulkCopy()
        {
            if (this.HasCompleteUpdate())
            {
                this.CreateReplicaTables();
            }
            this.UpdateInitializeBulkCopy(this.TableNamesAccessor.InitBulkOperationProcedureName);
        }

        protected bool HasCompleteUpdate()
        {
            return TableNamesAccessor.DataDiscoveryUpload == DataDiscoveryUploadMode.ForceCompleteUpdate;
        }

        /// <summary>
        /// Runs either the init or the end procedure with two parameters: the bulk-mode flag (1 in
        /// a forced complete update, otherwise 0) and the auditor ID from the table-names accessor.
        /// </summary>
        private void UpdateInitializeBulkCopy(string storedProcedureName)
        {
            var bulkCopyMode = this.HasCompleteUpdate();

            using (var cmd = new SqlCommandCreator())
            {
                var command = cmd.Create(connection, storedProcedureName,
                    this.Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout);
                command.CommandType = CommandType.StoredProcedure;

                SqlCommandCreator.AddSqlParameter(command,
                    BulkModeParameterName, SqlDbType.Int, bulkCopyMode ? 1 : 0);

                SqlCommandCreator.AddSqlParameter(command,
                    TableNamesAccessor.StoredProcedureParameterAuditorIDName, SqlDbType.Int, TableNamesAccessor.StoredProcedureParameterAuditorID);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Takes only the auditor ID; InitializeBulkCopy calls it in a forced complete update,
        /// before the init procedure.
        /// </summary>
        private void CreateReplicaTables()
        {
            this.LogWriter.TraceInformation("Create replica tables");

            using (var cmd = new SqlCommandCreator())
            {
                var command = cmd.Create(connection, TableNamesAccessor.CreateReplicaTablesProcedureName,
                    this.Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout);
                command.CommandType = CommandType.StoredProcedure;

                SqlCommandCreator.AddSqlParameter(command,
                    TableNamesAccessor.StoredProcedureParameterAuditorIDName, SqlDbType.Int, TableNamesAccessor.StoredProcedureParameterAuditorID);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Takes only the auditor ID; FinalizeBulkCopy calls it between the two renaming hooks.
        /// </summary>
        private void SwitchReplicaTables()
        {
            this.LogWriter.TraceInformation("Switch replica tables");

            using (var cmd = new SqlCommandCreator())
            {
                var command = cmd.Create(connection, TableNamesAccessor.SwitchReplicaTablesProcedureName,
                    this.Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout);
                command.CommandType = CommandType.StoredProcedure;

                SqlCommandCreator.AddSqlParameter(command,
                    TableNamesAccessor.StoredProcedureParameterAuditorIDName, SqlDbType.Int, TableNamesAccessor.StoredProcedureParameterAuditorID);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// CHECKPOINT writes the database's dirty pages to disk; DBCC DROPCLEANBUFFERS then removes
        /// the clean pages from the buffer pool.
        /// </summary>
        public void ShrinkDatabase()
        {
            this.LogWriter.TraceInformation("Shrink database");

            SqlCommandCreator.ExecuteSqlQuery(connection, "CHECKPOINT; DBCC DROPCLEANBUFFERS;",
                    this.Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout);
        }

        /// <summary>
        /// The end procedure runs first and in every mode; only in a forced complete update do the
        /// renaming hook, the switch and the renamed hook follow, in that order, so subclasses can
        /// act just before and just after the switch.
        /// </summary>
        private void FinalizeBulkCopy()
        {
            this.UpdateInitializeBulkCopy(TableNamesAccessor.EndBulkOperationProcedureName);
            if (this.HasCompleteUpdate())
            {
                this.OnReplicaTablesRenaming();
                this.SwitchReplicaTables();
                this.OnReplicaTablesRenamed();
            }
        }

        protected virtual void OnReplicaTablesRenaming()
        {
        }
        protected virtual void OnReplicaTablesRenamed()
        {
        }

        /// <summary>
        /// Uses SqlDeleteHiddenObjectsCommandTimeout rather than the general command timeout, and
        /// runs inside a TimeDiagnostic scope.
        /// </summary>
        private void DeleteHiddenDataObjectRecords()
        {
            using (new TimeDiagnostic(LogWriter))
            {
                this.LogWriter.TraceInformation("Remove data from database for hide monitored objects");
                using (var cmd = new SqlCommandCreator())
                {
                    var command = cmd.Create(connection, TableNamesAccessor.DeleteHiddenDataProcedureName,
                        Configuration.CoreConfiguration.MatchingSettings.SqlDeleteHiddenObjectsCommandTimeout);
                    command.CommandType = CommandType.StoredProcedure;
                    SqlCommandCreator.AddSqlParameter(command,
                        TableNamesAccessor.StoredProcedureParameterAuditorIDName, SqlDbType.Int, TableNamesAccessor.StoredProcedureParameterAuditorID);

                    command.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// All bulk copies pass through the retrying writer on the current connection, in the order
        /// the tables are given.
        /// </summary>
        private void InsertBulkDataIntoDatabase(IEnumerable<DataTable> tables)
        {
            failedBulkCopyDataWriter.InsertBulkCopy(connection, tables);
        }

        /// <summary>
        /// Clearing first lets the caller pass a table that already has rows; AcceptChanges leaves
        /// every new row in the Unchanged state.
        /// </summary>
        private void PopulateClassifications(DataTable classTable, IEnumerable<DataClassificationObject> dataObjects)
        {
            classTable.Clear();

            foreach (var dataObject in dataObjects)
            {
                PopulateClassifications(classTable, dataObject);
            }

            classTable.AcceptChanges();
        }

        /// <summary>
        /// Follows the same clear, fill and AcceptChanges sequence as PopulateClassifications.
        /// </summary>
        private void PopulateDataClassificationObjects(DataTable dcObjectsTable, IEnumerable<DataClassificationObject> dataObjects)
        {
            dcObjectsTable.Clear();

            foreach (var dataObject in dataObjects)
            {
                PopulateDataClassificationObjects(dcObjectsTable, dataObject);
            }

            dcObjectsTable.AcceptChanges();
        }

        /// <summary>
        /// InsertDataRow only builds the row; it is added to the table here.
        /// </summary>
        private void PopulateDataClassificationObjects(DataTable dcObjectsTable, DataClassificationObject dataObject)
        {
            var row = InsertDataRow(dcObjectsTable, dataObject);
            dcObjectsTable.Rows.Add(row);
        }

        /// <summary>
        /// Virtual, so subclasses can change the values, but the column names used here must exist
        /// in the table from CreateDataClassificationObjectsTable. DataObjectID takes the
        /// renumbered Index, Type is converted by DcObjectTypesQueryBuilder, and UploadPhase stores
        /// the status cast to int.
        /// </summary>
        protected virtual DataRow InsertDataRow(DataTable dcObjectsTable, DataClassificationObject dataObject)
        {
            var row = dcObjectsTable.NewRow();
            row[DataClassificationObjectDataTableColumn.DataObjectID] = dataObject.Index;
            row[DataClassificationObjectDataTableColumn.URL] = dataObject.PageUrl;
            row[DataClassificationObjectDataTableColumn.Type] = this.DcObjectTypesQueryBuilder.ConvertRawTypeToDbRawType(dataObject.RawType);
            row[DataClassificationObjectDataTableColumn.IndentLevel] = dataObject.IndentLevel;
            row[DataClassificationObjectDataTableColumn.UploadPhase] = (int)dataObject.UploadStatus;
            row[DataClassificationObjectDataTableColumn.SourcePageID] = dataObject.SourcePageId;
            row[DataClassificationObjectDataTableColumn.MonitoringPlanID] = dataObject.MonitoringPlanId;
            row[DataClassificationObjectDataTableColumn.UniqueItemID] = dataObject.ItemId;

            return row;
        }

        /// <summary>
        /// Three columns: class ID as int, and object ID and upload phase as long. The table is
        /// named after DataObjectReferencesTableName, and CaseSensitive with InvariantCulture keeps
        /// string comparisons inside the table independent of the current culture.
        /// </summary>
        private DataTable CreateObjectClassificationsTable()
        {
            var classTable = new DataTable(TableNamesAccessor.DataObjectReferencesTableName)
            {
                CaseSensitive = true,
                Locale = CultureInfo.InvariantCulture
            };
            var classColumn = new DataColumn()
            {
                DataType = typeof(int),
                ColumnName = DataObjectClassificationTableColumn.DataClassID,
            };
            var dataObjectIdColumn = new DataColumn()
            {
                DataType = typeof(long),
                ColumnName = DataObjectClassificationTableColumn.DataObjectID
            };
            var uploadPhase = new DataColumn()
            {
                DataType = typeof(long),
                ColumnName = DataObjectClassificationTableColumn.UploadPhase
            };

            classTable.Columns.Add(classColumn);
            classTable.Columns.Add(dataObjectIdColumn);
            classTable.Columns.Add(uploadPhase);

            return classTable;
        }

        /// <summary>
        /// Eight columns, named after DataObjectsTableName; virtual, so a subclass that changes
        /// InsertDataRow can change the columns to match. IndentLevel is typed as string even
        /// though it is filled from the object's IndentLevel.
        /// </summary>
        protected virtual DataTable CreateDataClassificationObjectsTable()
        {
            var dcObjectsTable = new DataTable(TableNamesAccessor.DataObjectsTableName)
            {
                CaseSensitive = true,
                Locale = CultureInfo.InvariantCulture
            };
            var idColumn = new DataColumn
            {
                DataType = typeof(long),
                ColumnName = DataClassificationObjectDataTableColumn.DataObjectID
            };
            var urlColumn = new DataColumn
            {
                DataType = typeof(string),
                ColumnName = DataClassificationObjectDataTableColumn.URL
            };
            var typeColumn = new DataColumn()
            {
                DataType = typeof(string),
                ColumnName = DataClassificationObjectDataTableColumn.Type
            };
            var indentLevelColumn = new DataColumn()
            {
                DataType = typeof(string),
                ColumnName = DataClassificationObjectDataTableColumn.IndentLevel
            };
            var uploadPhaseColumn = new DataColumn()
            {
                DataType = typeof(int),
                ColumnName = DataClassificationObjectDataTableColumn.UploadPhase
            };
            var sourcePageIdColumn = new DataColumn()
            {
                DataType = typeof(int),
                ColumnName = DataClassificationObjectDataTableColumn.SourcePageID
            };
            var monitoringPlanIdColumn = new DataColumn()
            {
                DataType = typeof(int),
                ColumnName = DataClassificationObjectDataTableColumn.MonitoringPlanID
            };
            var uniqueItemIdColumn = new DataColumn()
            {
                DataType = typeof(int),
                ColumnName = DataClassificationObjectDataTableColumn.UniqueItemID
            };

            dcObjectsTable.Columns.Add(idColumn);
            dcObjectsTable.Columns.Add(urlColumn);
            dcObjectsTable.Columns.Add(typeColumn);
            dcObjectsTable.Columns.Add(indentLevelColumn);
            dcObjectsTable.Columns.Add(uploadPhaseColumn);
            dcObjectsTable.Columns.Add(sourcePageIdColumn);
            dcObjectsTable.Columns.Add(monitoringPlanIdColumn);
            dcObjectsTable.Columns.Add(uniqueItemIdColumn);
            return dcObjectsTable;
        }

        /// <summary>
        /// One row for each class ID: an object with three classifications yields three rows
        /// sharing its DataObjectID and phase, and an object with none yields no rows.
        /// </summary>
        private void PopulateClassifications(DataTable table, DataClassificationObject prevObject)
        {
            foreach (var classId in prevObject.Classifications)
            {
                var row = table.NewRow();

                row[DataObjectClassificationTableColumn.DataClassID] = classId;
                row[DataObjectClassificationTableColumn.DataObjectID] = prevObject.Index;
                // The phase is stored as a bool, true for any status other than New, in a
                // column typed as long.
                row[DataObjectClassificationTableColumn.UploadPhase] = GetPhaseAsNumber(prevObject);

                table.Rows.Add(row);
            }
        }

        private bool GetPhaseAsNumber(DataClassificationObject dcObject)
        {
            return
                dcObject.UploadStatus != DataDiscoveryObjectUploadStatus.New;
        }

        /// <summary>
        /// Open calls this before building the connection string, which names this database.
        /// </summary>
        private void CreateOrUpdateDataDiscoveryDatabase()
        {
            dataClassificationDatabaseCreator.Create();
        }

        private void ResetCancellation()
        {
            CancellationSource.Reset();
        }

        /// <summary>
        /// Combines the connection settings from the user configuration with
        /// DataDiscoveryClassificationDatabaseName; called both when tracing and when connecting.
        /// </summary>
        private string GetConnectionStringOrThrowException()
        {
            return SqlConnectionCreator.Create(
                Configuration.UserConfiguration.EllavanAuditorSettings.Connection,
                this.DataDiscoveryClassificationDatabaseName);
        }

        /// <summary>
        /// Steps run in a fixed order. Cancellation is reset so an earlier Cancel does not affect
        /// the new session, and the database is created or updated before the connection that names
        /// it is opened. The index offset is then read over that connection, and the updaters are
        /// built last so they receive the opened connection.
        /// </summary>
        public void Open()
        {
            this.TraceConnectionString();

            this.ResetCancellation();
            this.CreateOrUpdateDataDiscoveryDatabase();

            this.connection = new SqlConnection(GetConnectionStringOrThrowException());
            connection.Open();

            this.TraceSqlServerVersion(connection);

            this.lastDataObjectIndex = this.ReadLastDataObjectIndex();

            this.categoriesUpdater = new DataDiscoveryCategoriesSourcesUpdater(this.Configuration, this.CancellationSource, this.connection, DcObjectTypesQueryBuilder, this.TableNamesAccessor, this.logWriter);
            this.monitoringPlansUpdater = new DataDiscoveryMonitoringPlansUpdater(this.Configuration, this.CancellationSource, this.connection, this.supportedDataSourceType, this.supportedMonitoringPlanItemTypes, this.TableNamesAccessor, this.logWriter);
        }

        /// <summary>
        /// Disposes the count writer and the database creator, and closes the connection only if
        /// Open assigned one.
        /// </summary>
        public void Dispose()
        {
            objectsCountByClassesDataWriter.Dispose();
            ((IDisposable)dataClassificationDatabaseCreator).Dispose();

            if (this.connection != null)
            {
                this.connection.Close();
            }
        }

        /// <summary>
        /// Logs the target database name under the given message; the traced form of the connection
        /// string is passed as an extra argument.
        /// </summary>
        private void TraceConnectionString()
        {
            this.LogWriter.TraceInformation(
                "Connection Sql Server database: {0}",
                this.DataDiscoveryClassificationDatabaseName,
                SqlConnectionCreator.TraceSqlConnection(GetConnectionStringOrThrowException()));
        }

        /// <summary>
        /// Logs the server version of the opened connection under the given label.
        /// </summary>
        private void TraceSqlServerVersion(SqlConnection connection)
        {
            SqlServerTraceHelper.TraceSqlServerConnectionVersion(connection, "Data discovery database version", LogWriter);
        }
    }
}
