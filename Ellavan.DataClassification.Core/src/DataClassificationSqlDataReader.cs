/*
 * Reads data classification objects, classes and classification results from a SQL Server database
 * over one connection that Open creates and Dispose closes. Paging, temp-table and category work
 * is handed to helper readers, which get the same connection, configuration, log writer and
 * cancellation source. The scalar queries (new, deleted, min and max index) run inside a callback
 * from DataDiscoverySupportedSourcesSqlTempTableReader, which passes a transaction that the
 * command must join. Open must run before any read. Cancel makes the row loops and batch loops
 * stop early and return what they have so far.
 */
using Ellavan.DataClassification.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.DataClassification.Core.Categories;
using Ellavan.DataDiscovery.Utils;

namespace Ellavan.DataClassification.Core
{
    public class DataClassificationSqlDataReader: IDataClassificationDataReader
    {
        /// <summary>
        /// One cancellation source per instance. Cancel sets it, Open resets it, and every helper
        /// reader built here is given it, so one Cancel call reaches all of them.
        /// </summary>
        private readonly ICancellationSource _cancellation = new CancellationSource();

        /// <summary>
        /// Stores the collaborators only. No connection is made here, so Connection stays null
        /// until Open runs.
        /// </summary>
        public DataClassificationSqlDataReader(
            DataDiscoveryConfiguration configuration,
            IDataDiscoveryTableNamesAccessor tableNamesAccessor, 
            IDcObjectTypesQueryBuilder dcObjectTypesQueryBuilder,
            IDataRecordConvertor dataRecordConvertor,
            IDataFolderClassificationsReader folderClassificationsReader,
            ILogWriter logWriter, 
            IDataObjectsSqlDataRecordFields sqlDataRecordFields)
        {
            Configuration = configuration;
            SetTableNamesAccessor(tableNamesAccessor);
            _dcObjectTypesQueryBuilder = dcObjectTypesQueryBuilder;
            SetFolderClassificationsReader(folderClassificationsReader);
            SetRecordConvertor(dataRecordConvertor);
            _logWriter = logWriter;
            SqlDataRecordFields = sqlDataRecordFields;
        }

        protected DataDiscoveryConfiguration Configuration { get; set; }
        /// <summary>
        /// Null until Open assigns it. Every query method passes it straight to a command or helper
        /// reader, so calling them before Open has no usable connection. Subclasses can use it from
        /// OnOpened.
        /// </summary>
        protected SqlConnection Connection { get; set; }

        /// <summary>
        /// Column list for data object queries. ReadSources puts its ConvertTo output into the
        /// SELECT list, and the same object goes to the page and id readers so their rows match
        /// what RecordConvertor expects.
        /// </summary>
        protected IDataObjectsSqlDataRecordFields SqlDataRecordFields { get; }

        private IDataFolderClassificationsReader FolderClassificationsReader { get; set; }
        private void SetFolderClassificationsReader(IDataFolderClassificationsReader x)
        {
            FolderClassificationsReader = x;
        }
        
        private IDataDiscoveryTableNamesAccessor TableNamesAccessor { get; set; }
        private void SetTableNamesAccessor(IDataDiscoveryTableNamesAccessor x)
        {
            TableNamesAccessor = x;
        }

        private readonly IDcObjectTypesQueryBuilder _dcObjectTypesQueryBuilder;

        private IDataRecordConvertor RecordConvertor { get; set; }

        private void SetRecordConvertor(IDataRecordConvertor x)
        {
            RecordConvertor = x;
        }
        private readonly ILogWriter _logWriter;
        private ILogWriter LogWriter => _logWriter;

        /// <summary>
        /// Rebuilt from configuration on each call, so Open builds it twice: once for the log line
        /// and once for the connection.
        /// </summary>
        private string ConstructConnectionString() => SqlConnectionCreator.Create(Configuration.UserConfiguration.DataClassificationSettings.Connection);

        /// <summary>
        /// The cancellation reset comes before the connection is made, so a Cancel from an earlier
        /// session does not stop reads on the new one. OnOpened runs last, once the connection is
        /// open and its version has been traced.
        /// </summary>
        public void Open()
        {
            WriteConnectionOpening();
            ResetCancellation();
            Connection = new SqlConnection(ConstructConnectionString());
            Connection.Open();
            TraceSqlServerConnectionVersion(Connection);
            OnOpened();
        }

        /// <summary>
        /// Hook for subclasses that runs right after the connection opens. Here it does nothing.
        /// </summary>
        protected virtual void OnOpened()
        {
        }

        /// <summary>
        /// Pages all data objects for the given sources, with no classify-date filter. Compare
        /// ReadNewDataObjects, which passes a date.
        /// </summary>
        public HashSet<DataClassificationObject> Read(int startingRowNumber, int rowCountPerPage, IEnumerable<DataClassificationObject> supportedSources)
            => ReadDataObjectsPage(startingRowNumber, rowCountPerPage, supportedSources);

        public HashSet<DataClassificationObject> Read(IEnumerable<int> idPages)
        {
            return ReadDataObjectsByIdPage(idPages);
        }

        /// <summary>
        /// Loads every file or folder data object whose DataClassificationStatus is not 0, with no
        /// paging. The conversion starts at column 0 because the SELECT list is just the configured
        /// fields. Rows that the comparer treats as equal collapse into one entry. A cancel returns
        /// the rows read so far.
        /// </summary>
        public HashSet<DataClassificationObject> ReadSources()
        {
            LogWriter.TraceInformation(@"Starting reading data objects without content search");
            var result = new HashSet<DataClassificationObject>(new DataObjectStateEqualityComparer());
            var queryString = string.Format(@"select {0} from DataObjects where (not DataClassificationStatus=0) and (Type in ({2},{3}))", SqlDataRecordFields.ConvertTo(), 0, _dcObjectTypesQueryBuilder.FileTypesQuery(), _dcObjectTypesQueryBuilder.FolderTypesQuery());
            using (var sqlCommandCreator = new SqlCommandCreator())
            using (var dataReader = sqlCommandCreator.Create(Connection, queryString, Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout).ExecuteReader())
            {
                while (ReadData(dataReader))
                {
                    var dcObject = ConvertToDcObject(dataReader, 0);
                    result.Add(dcObject);
                }
                return result;
            }
        }

        /// <summary>
        /// Gives 1 if any file-type object joined to the supported sources has the given status and
        /// was updated after the given time; otherwise it gives no row. The time and status are
        /// bound as parameters by the caller.
        /// </summary>
        private string HasNewClassifiedDataObjectsString(IEnumerable<DataClassificationObject> supportedSources)
            => string.Format(@"SELECT TOP 1 1 FROM DataObjects dataObjects INNER JOIN {1} supportedSources ON supportedSources.PID = dataObjects.PID WHERE dataObjects.Type IN ({0}) AND (dataObjects.DataClassificationStatus = @statusValue AND dataObjects.SensitiveCategoriesLastUpdated > @classifyDateTime)", 
                _dcObjectTypesQueryBuilder.FileTypesQuery(), DataDiscoverySupportedSourcesSqlTempTableReader.SupportedSourcesQuery(supportedSources));

        /// <summary>
        /// The sources are turned into a list once, so the temp table and the query built in the
        /// callback see the same items. The callback stores its answer in the captured local. If
        /// the callback does not run, the method returns the initial false.
        /// </summary>
        public bool HasNewClassifiedDataObjects(DateTime classifyDateTime, IEnumerable<DataClassificationObject> supportedSources)
        {
            var result = false;
            var supportedSourcesList = supportedSources.ToList();
            var readSupportedSources = new DataDiscoverySupportedSourcesSqlTempTableReader(Configuration, _cancellation, Connection, transaction =>
                {
                    result = HasNewClassifiedDataObjectValues(transaction, classifyDateTime, supportedSourcesList);
                }, LogWriter);
            readSupportedSources.Read(supportedSourcesList);
            return result;
        }

        /// <summary>
        /// The command must join the transaction passed in by the temp-table reader. With no row,
        /// ExecuteScalar returns null, which Convert.ToInt32 turns into 0, giving false. A row
        /// gives 1, giving true.
        /// </summary>
        private bool HasNewClassifiedDataObjectValues(SqlTransaction transaction, DateTime classifyDateTime, IEnumerable<DataClassificationObject> supportedSources)
        {
            var commandText = HasNewClassifiedDataObjectsString(supportedSources);
            using (var sqlCommandCreator = new SqlCommandCreator())
            {
                var command = sqlCommandCreator.Create(Connection, commandText, Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout);
                command.Transaction = transaction;

                SqlCommandCreator.AddSqlParameter(command, @"@classifyDateTime", SqlDbType.DateTime, classifyDateTime);
                // The status is sent as the enum's integer value, to match the integer column.
                SqlCommandCreator.AddSqlParameter(command, @"@statusValue", SqlDbType.Int, Convert.ToInt32(DataClassificationStatus.Classified));

                return Convert.ToInt32(command.ExecuteScalar()) != 0;
            }
        }

        /// <summary>
        /// Same shape as the new-objects check, but filtered only by status, with no time limit.
        /// </summary>
        private string DeletedDataObjectsString(IEnumerable<DataClassificationObject> supportedSources)
            => string.Format(@"SELECT TOP 1 1 FROM DataObjects dataObjects INNER JOIN {1} supportedSources ON supportedSources.PID = dataObjects.PID WHERE dataObjects.Type IN ({0}) AND (dataObjects.DataClassificationStatus = @statusValue)",
                _dcObjectTypesQueryBuilder.FileTypesQuery(), DataDiscoverySupportedSourcesSqlTempTableReader.SupportedSourcesQuery(supportedSources));

        /// <summary>
        /// Same pattern as HasNewClassifiedDataObjects: the sources become a list once, and the
        /// callback's result flows out through the captured local, which starts as false.
        /// </summary>
        public bool HasDeletedDataObjects(IEnumerable<DataClassificationObject> supportedSources)
        {
            var result = false;
            var supportedSourcesList = supportedSources.ToList();
            var readSupportedSources = new DataDiscoverySupportedSourcesSqlTempTableReader(Configuration, _cancellation, Connection, transaction =>
                {
                    result = HasDeletedDataObjectValues(transaction, supportedSourcesList);
                }, LogWriter);
            readSupportedSources.Read(supportedSourcesList);
            return result;
        }

        private bool HasDeletedDataObjectValues(SqlTransaction transaction, IEnumerable<DataClassificationObject> supportedSources)
        {
            var commandText = DeletedDataObjectsString(supportedSources);
            using (var sqlCommandCreator = new SqlCommandCreator())
            {
                var command = sqlCommandCreator.Create(Connection, commandText, Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout);
                command.Transaction = transaction;

                // Looks for file objects marked ToDelete.
                SqlCommandCreator.AddSqlParameter(command, @"@statusValue", SqlDbType.Int, Convert.ToInt32(DataClassificationStatus.ToDelete));

                return Convert.ToInt32(command.ExecuteScalar()) != 0;
            }
        }

        /// <summary>
        /// The lowest IDInTable among file and folder objects of the supported sources, found by
        /// ascending order with TOP 1.
        /// </summary>
        private string MinDataObjectIndexString(IEnumerable<DataClassificationObject> supportedSources)
            => string.Format(@"SELECT TOP 1 dataObjects.IDInTable FROM DataObjects dataObjects INNER JOIN {1} supportedSources ON supportedSources.PID = dataObjects.PID WHERE dataObjects.Type IN ({0}) order by dataObjects.IDInTable asc", 
                _dcObjectTypesQueryBuilder.FileFolderTypesQuery(), DataDiscoverySupportedSourcesSqlTempTableReader.SupportedSourcesQuery(supportedSources));

        /// <summary>
        /// Returns 0 if the callback does not run. Together with ReadMaxDataObjectIndex it gives
        /// the ID range of the objects to page through.
        /// </summary>
        public int ReadMinDataObjectIndex(IEnumerable<DataClassificationObject> supportedSources)
        {
            var result = default(int);
            var supportedSourcesList = supportedSources.ToList();
            var readSupportedSources = new DataDiscoverySupportedSourcesSqlTempTableReader(Configuration, _cancellation, Connection, transaction =>
                {
                    result = ReadMinDataObjectIndexValues(transaction, supportedSourcesList);
                }, LogWriter);
            readSupportedSources.Read(supportedSourcesList);
            return result;
        }

        private int ReadMinDataObjectIndexValues(SqlTransaction transaction, IEnumerable<DataClassificationObject> supportedSources)
        {
            var commandText = MinDataObjectIndexString(supportedSources);
            using (var sqlCommandCreator = new SqlCommandCreator())
            {
                var command = sqlCommandCreator.Create(Connection, commandText, Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout);
                command.Transaction = transaction;

                // With no matching row, ExecuteScalar gives null and the result is 0, the same
                // value a real IDInTable of 0 would give.
                var result = Convert.ToInt32(command.ExecuteScalar());

                return result;
            }
            
        }

        /// <summary>
        /// Same as the minimum query, but in descending order, so TOP 1 picks the highest
        /// IDInTable.
        /// </summary>
        private string MaxDataObjectIndexString(IEnumerable<DataClassificationObject> supportedSources)
            => string.Format(@"SELECT TOP 1 dataObjects.IDInTable FROM DataObjects dataObjects INNER JOIN {1} supportedSources ON supportedSources.PID = dataObjects.PID WHERE dataObjects.Type IN ({0}) order by dataObjects.IDInTable desc",
                _dcObjectTypesQueryBuilder.FileFolderTypesQuery(), DataDiscoverySupportedSourcesSqlTempTableReader.SupportedSourcesQuery(supportedSources));

        public int ReadMaxDataObjectIndex(IEnumerable<DataClassificationObject> supportedSources)
        {
            var result = default(int);
            var supportedSourcesList = supportedSources.ToList();
            var readSupportedSources = new DataDiscoverySupportedSourcesSqlTempTableReader(Configuration, _cancellation, Connection, transaction =>
                {
                    result = ReadMaxDataObjectIndexValues(transaction, supportedSourcesList);
                }, LogWriter);
            readSupportedSources.Read(supportedSourcesList);
            return result;
        }

        /// <summary>
        /// With no rows the result is 0 here too. So for a source set with no objects, both min and
        /// max come back as 0.
        /// </summary>
        private int ReadMaxDataObjectIndexValues(SqlTransaction transaction, IEnumerable<DataClassificationObject> supportedSources)
        {
            var commandText = MaxDataObjectIndexString(supportedSources);
            using (var sqlCommandCreator = new SqlCommandCreator())
            {
                var command = sqlCommandCreator.Create(Connection, commandText, Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout);
                command.Transaction = transaction;
                var result = Convert.ToInt32(command.ExecuteScalar());

                return result;
            }
        }

        /// <summary>
        /// The page end is start plus count. For example, start 200 and count 50 call ReadPage(200,
        /// 250). The classify date is passed through to the page reader.
        /// </summary>
        public HashSet<DataClassificationObject> ReadNewDataObjects(int startingRowNumber, int rowCountPerPage, DateTime classifyDateTime, IEnumerable<DataClassificationObject> supportedSources)
            => ReadNewDataObjects(supportedSources).ReadPage(startingRowNumber, startingRowNumber + rowCountPerPage, classifyDateTime);

        /// <summary>
        /// Builds a fresh page reader on each call, bound to the current connection and
        /// cancellation source. Despite its name, the plain, new and delete page reads all use it.
        /// </summary>
        private IDataObjectsSqlPageReader ReadNewDataObjects(IEnumerable<DataClassificationObject> supportedSources)
            => new DataObjectsSqlPageReader(Configuration, _cancellation, Connection, RecordConvertor, supportedSources, _dcObjectTypesQueryBuilder, LogWriter, SqlDataRecordFields);

        /// <summary>
        /// Uses the same page arithmetic as Read, but through ReadPageToDelete.
        /// </summary>
        public HashSet<DataClassificationObject> ReadDeletedDataObjects(int startingRowNumber, int rowCountPerPage, IEnumerable<DataClassificationObject> supportedSources)
            => ReadDeletedDataObjectsPage(startingRowNumber, rowCountPerPage, supportedSources);

        /// <summary>
        /// Only sets the shared flag. Loops check it before their next row or batch, so a query
        /// that is already running is not interrupted.
        /// </summary>
        public void Cancel()
        {
            _cancellation.Cancel();
        }

        private void ResetCancellation()
        {
            _cancellation.Reset();
        }

        private void WriteConnectionOpening()
        {
            LogWriter.TraceInformation(@"Starting establishment of connection with string " + SqlConnectionCreator.TraceSqlConnection(ConstructConnectionString()));
        }

        private void TraceSqlServerConnectionVersion(SqlConnection connection)
        {
            SqlServerTraceHelper.TraceSqlServerConnectionVersion(connection, @"Connected to database ", LogWriter);
        }

        /// <summary>
        /// The ids are turned into a list so that Any and the reader do not enumerate the source
        /// twice. An empty input returns an empty set without touching the database. Otherwise the
        /// set comes from DataDiscoveryDataObjectsReader, not the local set.
        /// </summary>
        private HashSet<DataClassificationObject> ReadDataObjectsByIdPage(IEnumerable<int> idPages)
        {
            idPages = idPages.ToList();
            var result = new HashSet<DataClassificationObject>(new DataObjectStateEqualityComparer());

            if (!idPages.Any()) return result;

            var readSources = new DataDiscoveryDataObjectsReader(Configuration, _cancellation, Connection, 
                RecordConvertor, LogWriter, SqlDataRecordFields);
            return readSources.ReadDataObjects(idPages);
        }

        /// <summary>
        /// Checks for cancellation before each row. A cancelled read looks like the end of the
        /// data, so callers get a partial result and no exception.
        /// </summary>
        private bool ReadData(IDataReader sqlDataReader)
        {
            if (_cancellation.IsCancellationRequested)
            {
                return false;
            }
            return sqlDataReader.Read();
        }

        /// <summary>
        /// QueryReadClasses is a lazy iterator: the query runs only when it is enumerated. ToList
        /// enumerates it here, so the data reader is drained and disposed before the method
        /// returns. When FilterOutNonsensitiveTaxonomies is set, classes are kept only if their
        /// Name appears in SensitiveCategories.Read().
        /// </summary>
        public IEnumerable<DataClassificationClass> ReadClasses()
        {
            var classes = QueryReadClasses();
            if (Configuration.UserConfiguration.FilterOutNonsensitiveTaxonomies)
            {
                var sensitiveCategories = SensitiveCategories.Read();
                classes = classes.Where(x => sensitiveCategories.Contains(x.Name));
            }
            return classes.ToList();
        }

        /// <summary>
        /// Because of yield return, the command and reader stay open until the caller finishes or
        /// abandons the enumeration. The using blocks then dispose them.
        /// </summary>
        private IEnumerable<DataClassificationClass> QueryReadClasses()
        {
            var queryString = @"SELECT DISTINCT ClassesTaxonomies.ID as CLassID, ClassesTaxonomies.Name as ClassName
                                        FROM Categories AS Categories
                                        INNER JOIN CategoryClassTaxonomy AS ClassesTaxonomies
                                        ON Categories.ClassifierID = ClassesTaxonomies.ID";
            using(var sqlCommandCreator = new SqlCommandCreator())
            using (var dataReader = sqlCommandCreator.Create(Connection, queryString, Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout).ExecuteReader())
            {
                while (ReadData(dataReader))
                {
                    yield return ConvertToDataClassificationClass(dataReader);
                }
            }
        }

        /// <summary>
        /// Returns the Classifier value of every ClassificationResult row for the object's PageId.
        /// Column 0 is cast straight to int. With no rows, or a cancel before the first row, the
        /// list is empty.
        /// </summary>
        public IEnumerable<int> ReadClassifications(DataClassificationObject dcObject)
        {
            var result = new List<int>();
            var queryString = string.Format(@"SELECT DataCategories.Classifier as Classifier
                                    FROM ClassificationResult AS ClassificationResult
                                    INNER JOIN DataCategories AS DataCategories
                                    ON DataCategories.ID = ClassificationResult.CategoryID
                                    WHERE PageID = {0}", dcObject.PageId);
            using (var sqlCommandCreator = new SqlCommandCreator())
            using (var dataReader = sqlCommandCreator.Create(Connection, queryString, Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout).ExecuteReader())
            {
                while (ReadData(dataReader))
                {
                    var item = (int)dataReader[0];

                    result.Add(item);
                }
                return result;
            }
        }

        /// <summary>
        /// Only File and Folder objects are used; other types are skipped. Files are processed in
        /// batches sized by ClassesBatch. For each batch, categories are read first, then the
        /// folder reader gets all folders plus that batch. Cancellation is checked before each
        /// batch. OnClassificationRead still runs after a cancel-triggered break.
        /// </summary>
        public void ReadClassifications(HashSet<DataClassificationObject> dcObjects)
        {
            OnClassificationReading(dcObjects);

            var files = dcObjects.Where(x => x.Type == DataObjectType.File).ToList();
            var folders = dcObjects.Where(x => x.Type == DataObjectType.Folder).ToList();

           foreach (var filesPage in files.Batch(Configuration.CoreConfiguration.MatchingSettings.ClassesBatch))
            {
                if (_cancellation.IsCancellationRequested) break;
                var filesPageList = filesPage.ToList();

                // Times each batch, covering both the category read and the folder read.
                using (var t = new TimeDiagnostic(LogWriter, null))
                {
                    LogWriter.TraceInformation($@"Queried {filesPageList.Count()} files on current filesPage");

                    ReadCategories(filesPageList);
                    // The full folder list is passed with every file batch, so the folder reader
                    // sees the files one batch at a time.
                    FolderClassificationsReader.Read(folders, filesPageList);
                }
            }

            OnClassificationRead(dcObjects);
        }
        /// <summary>
        /// Hook that runs before any batch. Here it does nothing.
        /// </summary>
        protected virtual void OnClassificationReading(HashSet<DataClassificationObject> dcObjects)
        {

        }

        /// <summary>
        /// Hook that runs after the batch loop, whether it finished or was cancelled. Here it does
        /// nothing.
        /// </summary>
        protected virtual void OnClassificationRead(HashSet<DataClassificationObject> dcObjects)
        {

        }

        /// <summary>
        /// Delegates to the folder classifications reader's missing-folders reader, passing only
        /// the configuration.
        /// </summary>
        public IEnumerable<DataClassificationObject> ReadMissingClassificationsCache()
            => FolderClassificationsReader.MissingFoldersReader.Read(Configuration);
        
        /// <summary>
        /// The base version ignores cacheObjects and falls back to the overload without arguments.
        /// Subclasses may override it to use them.
        /// </summary>
        public virtual IEnumerable<DataClassificationObject> ReadMissingClassificationsCache(HashSet<DataClassificationPathCache> cacheObjects)
            => ReadMissingClassificationsCache();

        /// <summary>
        /// Creates a new categories reader per batch on the shared connection and cancellation
        /// source. Results go into the objects passed in, so nothing is returned.
        /// </summary>
        private void ReadCategories(IEnumerable<DataClassificationObject> files)
        {
            var reader = new DataDiscoveryCategoriesReader(Configuration, _cancellation, Connection, LogWriter);
            reader.ReadCategories(files);
        }
        
        private HashSet<DataClassificationObject> ReadDataObjectsPage(int startingRowNumber, int rowCountPerPage, IEnumerable<DataClassificationObject> supportedSources)
        {
            var result = ReadNewDataObjects(supportedSources).ReadPage(startingRowNumber, startingRowNumber + rowCountPerPage);
            return result;
        }
        /// <summary>
        /// The exclusive-looking end is start plus count, as in the other page reads, but this path
        /// asks the page reader for objects to delete.
        /// </summary>
        private HashSet<DataClassificationObject> ReadDeletedDataObjectsPage(int startingRowNumber, int rowCountPerPage, IEnumerable<DataClassificationObject> supportedSources)
        {
            var result = ReadNewDataObjects(supportedSources).ReadPageToDelete(startingRowNumber, startingRowNumber + rowCountPerPage);
            return result;
        }

        /// <summary>
        /// startFrom tells the convertor which column the data object fields begin at.
        /// </summary>
        private DataClassificationObject ConvertToDcObject(IDataRecord dataRecord, int startFrom)
            => RecordConvertor.ConvertTo(Configuration, dataRecord, startFrom);

        /// <summary>
        /// Column 0 is cast straight to int, so a non-int value throws. Column 1 uses as string, so
        /// a NULL name becomes null instead of throwing.
        /// </summary>
        private DataClassificationClass ConvertToDataClassificationClass(SqlDataReader dataReader) => new DataClassificationClass
        {
            ClassId = (int)dataReader[0],
            Name = dataReader[1] as string
        };

        /// <summary>
        /// The folder classifications reader is disposed first, then the connection is closed. The
        /// null check lets Dispose run before Open without failing on the connection.
        /// </summary>
        public void Dispose()
        {
            FolderClassificationsReader.Dispose();
            Connection?.Close();
        }
    }
}
