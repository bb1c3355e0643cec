/*
 * Stores, clears and reads the set of data objects whose pages are classified on the data
 * classification server. Insert and Delete run SQL text produced by
 * DataClassificationConfFilterQueryBuilder. Read formats its own query with the data object source
 * table name and the file and folder type lists from the object type builder, and it turns each
 * row into an object holding only a page id and a url. All three use the connection passed to the
 * constructor and the configured command timeout.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification.Configuration;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DataClassification.Model;

namespace Ellavan.DataClassification.Core
{
    internal class DataDiscoveryCategoriesSourcesUpdater : IDataDiscoveryCategoriesSourcesUpdater
    {
        private SqlConnection connection;
        private readonly IDcObjectTypesQueryBuilder dcObjectTypesQueryBuilder;
        private readonly IDataDiscoveryTableNamesAccessor tableNameAccessor;
        private DataDiscoveryConfiguration configuration;
        private ICancellationSource cancellationSource;
        private readonly ILogWriter logWriter;
        private DataClassificationConfFilterQueryBuilder queryBuilder;

        public DataDiscoveryCategoriesSourcesUpdater(DataDiscoveryConfiguration configuration, ICancellationSource cancellationSource, SqlConnection connection, IDcObjectTypesQueryBuilder dcObjectTypesQueryBuilder, IDataDiscoveryTableNamesAccessor tableNameAccessor, ILogWriter logWriter)
        {
            this.Configuration = configuration;
            this.CancellationSource = cancellationSource;
            this.Connection = connection;
            this.dcObjectTypesQueryBuilder = dcObjectTypesQueryBuilder;
            this.tableNameAccessor = tableNameAccessor;
            this.logWriter = logWriter;
            this.QueryBuilder = new DataClassificationConfFilterQueryBuilder(tableNameAccessor);
        }

        private SqlConnection Connection
        {
            get => this.connection;
            set => this.connection = value;
        }

        private IDcObjectTypesQueryBuilder DcObjectTypesQueryBuilder => this.dcObjectTypesQueryBuilder;
        private IDataDiscoveryTableNamesAccessor TableNameAccessor => this.tableNameAccessor;
        private DataDiscoveryConfiguration Configuration
        {
            get => this.configuration;
            set => this.configuration = value;
        }

        private ICancellationSource CancellationSource
        {
            get => this.cancellationSource;
            set => this.cancellationSource = value;
        }

        private ILogWriter LogWriter => this.logWriter;
        private DataClassificationConfFilterQueryBuilder QueryBuilder
        {
            get => this.queryBuilder;
            set => this.queryBuilder = value;
        }

        /// <summary>
        /// {0} is later filled with the data object source table name, used by both FROM clauses.
        /// Processing 0 rows are filtered by file
        /// type and processing 1 rows by parent folder type. UNION drops duplicate rows.
        /// </summary>
        private string QueryGetConfObjectPages => @"SELECT [page_id]
      ,[page_url]
FROM [{0}]
WHERE processing = 0
AND file_type IN ({1})
UNION
SELECT [page_id]
      ,[page_url]
FROM [{0}]
WHERE processing = 1
AND parent_type  IN ({2})";

        public void Insert(IEnumerable<DataClassificationObject> confObjectPages)
        {
            // The whole collection is turned into one query string and run as a single command.
            this.ExecuteQuery(this.QueryBuilder.InsertConfSourcesQuery(confObjectPages));
        }

        public void Delete()
        {
            this.ExecuteQuery(this.QueryBuilder.DeleteConfSourcesQuery());
        }

        public HashSet<DataClassificationObject> Read()
        {
            return this.ReadConfObjectPages();
        }

        /// <summary>
        /// Shared by Insert and Delete; runs the given text on the stored connection with the
        /// configured timeout.
        /// </summary>
        private void ExecuteQuery(string query)
        {
            SqlCommandCreator.ExecuteSqlQuery(this.Connection, query, this.Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout);
        }

        private HashSet<DataClassificationObject> ReadConfObjectPages()
        {
            this.LogWriter.TraceInformation("Getting classified objects on data classification server.");

            var confObjectPages = new HashSet<DataClassificationObject>(new DataObjectStateEqualityComparer());
            // The strings for {1} and {2} are placed straight inside IN (...), so FileTypesQuery
            // and FolderTypesQuery must each yield a non-empty SQL list; an empty one is a syntax
            // error on the server.
            var query = string.Format(QueryGetConfObjectPages, this.TableNameAccessor.DataObjectSourcesTableName, this.DcObjectTypesQueryBuilder.FileTypesQuery(), this.DcObjectTypesQueryBuilder.FolderTypesQuery());

            // Unlike the page filter readers, this query runs without an explicit transaction.
            using (var cmdCreator = new SqlCommandCreator())
            using (SqlDataReader reader = cmdCreator.Create(this.Connection, query, this.Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout).ExecuteReader())
            {
                while (reader.Read())
                {
                    DataClassificationObject confObject = this.CreatePageStateFrom(reader);
                    // HashSet.Add ignores a row that DataObjectStateEqualityComparer treats as
                    // equal to one already added, so such a row is dropped.
                    confObjectPages.Add(confObject);
                }

                return confObjectPages;
            }
        }

        private DataClassificationObject CreatePageStateFrom(System.Data.IDataRecord reader)
        {
            var confObject = new DataClassificationObject();
            // The casts throw InvalidCastException on a NULL page_id or page_url; the object's
            // other fields keep their defaults.
            confObject.PageId = (int)reader[0];
            confObject.PageUrl = (string)reader[1];
            return confObject;
        }
    }
}
