/*
 * Loads the page ids of supported sources into the #SupportedPages temp table on a given SQL
 * connection, and exposes a JOIN clause that restricts data-object queries to those pages. The
 * constructor hands the table-creation script, the MERGE template and the parent-expansion command
 * to an inner DataDiscoverySqlTempTableReader. Read passes that reader the page ids from
 * DataDiscoverySupportedSourcesReader.ConvertSourcesTo under a timing diagnostic.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

using Ellavan.DataClassification.Interfaces;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.CommonAPI.Common;


namespace Ellavan.DataClassification.Core
{
    internal class DataDiscoverySupportedSourcesSqlTempTableReader
    {
        private readonly DataDiscoverySqlTempTableReader dataDiscoverySqlTempTableReader;
        private readonly ILogWriter logWriter;
        private SqlConnection connection;
        private DataDiscoveryConfiguration dataDiscoveryConfiguration;
        private ICancellationSource tokenSource;


        public DataDiscoverySupportedSourcesSqlTempTableReader(DataDiscoveryConfiguration dataDiscoveryConfiguration,
                                                               ICancellationSource tokenSource,
                                                               SqlConnection connection,
                                                               Action<SqlTransaction> addDependentTransaction,
                                                               ILogWriter logWriter)
        {
            DataDiscoveryConfiguration = dataDiscoveryConfiguration;
            TokenSource = tokenSource;
            Connection = connection;

            this.logWriter = logWriter;
            // The static query strings are initialized before this instance constructor runs, even
            // though they are declared below it.
            this.dataDiscoverySqlTempTableReader = new DataDiscoverySqlTempTableReader(dataDiscoveryConfiguration,
                                                                                       tokenSource,
                                                                                       connection,
                                                                                       createTempTableQuery,
                                                                                       readQuery,
                                                                                       readCommand,
                                                                                       "dc.dbo.InitBulkOperation",
                                                                                       addDependentTransaction,
                                                                                       logWriter);
        }


        /// <summary>
        /// Drops any #SupportedPages left in the session before recreating it with a single int Id
        /// column.
        /// </summary>
        private static readonly string createTempTableQuery =
            @"If (not object_id('tempdb..#SupportedPages') is null)
	Drop Table #SupportedPages
CREATE TABLE #SupportedPages(Id int)";

        /// <summary>
        /// The {0} slot takes the row list for VALUES; the MERGE inserts only ids not already in
        /// the table.
        /// </summary>
        private static readonly string readQuery = @"
MERGE INTO #SupportedPages as target USING 
(
VALUES {0}
) AS SOURCE(Id)
ON (target.Id = source.Id)
WHEN not MATCHED THEN
INSERT (Id) VALUES (source.Id);";


        private static readonly string readCommand = $@"
declare @pageId int,
		@parentId int

DECLARE db_cursor CURSOR FOR 
SELECT Id 
FROM #SupportedPages

OPEN db_cursor  
FETCH NEXT FROM db_cursor INTO @pageId

WHILE @@FETCH_STATUS = 0  
BEGIN  
		SET @parentId = NULL
		SELECT @parentId = ParentID from EllavanAuditCore.Hierarchy(NOLOCK) where PageID = @pageId

		IF @parentId IS NOT NULL
		MERGE INTO #SupportedPages as target USING 
		(
		VALUES (@parentId)
		) AS SOURCE(Id)
		ON (target.Id = source.Id)
		WHEN not MATCHED THEN
		INSERT (Id) VALUES (source.Id);

FETCH NEXT FROM db_cursor INTO @pageId
END 

CLOSE db_cursor  
DEALLOCATE db_cursor";


        private ILogWriter LogWriter => this.logWriter;


        private SqlConnection Connection
        {
            get { return this.connection; }
            set { this.connection = value; }
        }


        private DataDiscoveryConfiguration DataDiscoveryConfiguration
        {
            get { return this.dataDiscoveryConfiguration; }
            set { this.dataDiscoveryConfiguration = value; }
        }


        private ICancellationSource TokenSource
        {
            get { return this.tokenSource; }
            set { this.tokenSource = value; }
        }


        /// <summary>
        /// The ids include the 0 that ConvertSourcesTo appends, so the list passed on is never
        /// empty.
        /// </summary>
        public void Read(IEnumerable<DataClassificationObject> sources)
        {
            LogWriter.TraceVerbose("Reading supported sources data from query");

            using (new TimeDiagnostic(LogWriter, null))
            {
                this.dataDiscoverySqlTempTableReader.Read(DataDiscoverySupportedSourcesReader.ConvertSourcesTo(sources));
            }
        }
        public static string SupportedSourcesQuery(IEnumerable<DataClassificationObject> supportedSources)
        {
            // With any sources, the INNER JOIN limits dc.dbo.DataObjects rows to page ids in
            // #SupportedPages, so the temp table must exist on the same connection for the clause
            // to resolve. With no sources, it returns an empty string and adds no restriction.
            return supportedSources.Any() ? $"INNER JOIN #SupportedPages ON #SupportedPages.Id = dc.dbo.DataObjects.PageId" : string.Empty;
        }
    }
}
