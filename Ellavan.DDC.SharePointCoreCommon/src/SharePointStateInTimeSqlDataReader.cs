/*
 * Reads SharePoint state-in-time data from SQL Server: site collections through a formatted text
 * query, and hierarchy trees, object paths and parent links through stored procedures named by the
 * table names accessor. Each public read creates a SqlCommandCreator, builds a command on the
 * shared connection with a timeout from the matching settings, copies every row into a list
 * through an Extract helper, and disposes the creator in a finally block. Batch reads send their
 * object ids as a structured table built by ConvertIdsToTable. Results are fully read before
 * returning, so callers can use them after the reader is closed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;

namespace Ellavan.DDC.SharePointCoreCommon
{
    public partial class SharePointStateInTimeSqlDataReader : ISharePointStateInTimeSqlDataReader
    {
        private readonly ILogWriter _logWriter;
        /// <summary>
        /// Fills the third argument of the site collection query format string.
        /// </summary>
        private readonly int _databaseProductCode;
        private SqlConnection _connection;
        private DataDiscoveryConfiguration _configuration;
        private ICancellationSource _cancellationSource;
        /// <summary>
        /// Supplies the stored procedure names for the tree, path and parent reads.
        /// </summary>
        private readonly SharePointCommonDataDiscoveryTableNamesAccessor _tableNamesAccessor;

        /// <summary>
        /// Stores the dependencies without checking for null; a null configuration or connection
        /// only fails once a read runs.
        /// </summary>
        public SharePointStateInTimeSqlDataReader(DataDiscoveryConfiguration configuration,
            ICancellationSource cancellationSource, SqlConnection connection, ILogWriter logWriter,
            int databaseProductCode,
            SharePointCommonDataDiscoveryTableNamesAccessor tableNamesAccessor)
        {
            SetConfiguration(configuration);
            SetCancellationSource(cancellationSource);
            SetConnection(connection);

            _logWriter = logWriter;
            _databaseProductCode = databaseProductCode;
            _tableNamesAccessor = tableNamesAccessor;
        }

        public SharePointCommonDataDiscoveryTableNamesAccessor TableNamesAccessor
        {
            get { return _tableNamesAccessor; }
        }

        /// <summary>
        /// Uses SqlCommandTimeout, while the stored procedure reads use
        /// SqlCalculateRequiredAttributesCommandTimeout.
        /// </summary>
        public IEnumerable<SharePointSiteCollectionObject> ReadSiteCollections()
        {
            var sitCollections = new List<SharePointSiteCollectionObject>();
            var sqlCommandCreator = new SqlCommandCreator();

            try
            {
                // ExecuteReader runs before the using block takes the reader; if it throws, the
                // finally still disposes the command creator.
                var spReader = sqlCommandCreator.Create(GetConnection(), BuildSiteCollectionQuery(), GetConfiguration().CoreConfiguration.MatchingSettings.SqlCommandTimeout).ExecuteReader();

                // Returning inside the using closes the reader first; the finally then disposes
                // the creator.
                using (var reader = spReader)
                {
                    while (reader.Read())
                    {
                        var siteCollection = ExtractSharePointSiteCollectionObject(reader);
                        sitCollections.Add(siteCollection);
                    }

                    return sitCollections;
                }
            }
            finally
            {
                sqlCommandCreator.Dispose();
            }
        }

        /// <summary>
        /// Returns every row of the tree procedure for one site collection, each mapped by
        /// ExtractParentObject.
        /// </summary>
        public IList<SharePointSitParentObject> ReadSiteCollectionHierarchyTree(SharePointDataClassificationObject siteCollectionObject)
        {
            var parentObjects = new List<SharePointSitParentObject>();
            var sqlCommandCreator = new SqlCommandCreator();

            try
            {
                var command = sqlCommandCreator.Create(GetConnection(), TableNamesAccessor.SpGetTreeForSiteCollection, GetConfiguration().CoreConfiguration.MatchingSettings.SqlCalculateRequiredAttributesCommandTimeout);
                command.CommandType = CommandType.StoredProcedure;

                // A null siteCollectionObject throws NullReferenceException here, after the
                // command exists, so the finally still runs.
                SqlCommandCreator.AddSqlParameter(command, "@ObjectID", SqlDbType.UniqueIdentifier, siteCollectionObject.ObjectId);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        parentObjects.Add(ExtractParentObject(reader));
                    }
                }
            }
            finally
            {
                sqlCommandCreator.Dispose();
            }

            return parentObjects;
        }

        public IList<SharePointSitPathObject> ReadObjectPath(IEnumerable<SharePointDataClassificationObject> classificationObject)
        {
            var objectPaths = new List<SharePointSitPathObject>();
            var sqlCommandCreator = new SqlCommandCreator();
            try
            {
                var command = sqlCommandCreator.Create(GetConnection(), TableNamesAccessor.SpGetObjectPathsProcedureName, GetConfiguration().CoreConfiguration.MatchingSettings.SqlCalculateRequiredAttributesCommandTimeout);
                command.CommandType = CommandType.StoredProcedure;

                SqlCommandCreator.AddSqlParameter(command, "@input", SqlDbType.Structured, ConvertIdsToTable(classificationObject));
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        objectPaths.Add(ExtractObjectPath(reader));
                    }
                }
            }
            finally
            {
                sqlCommandCreator.Dispose();
            }
            return objectPaths;
        }

        public IList<SharePointParentDependencyObject> ReadParentByObject(IEnumerable<SharePointDataClassificationObject> classificationObjects)
        {
            var parents=new List<SharePointParentDependencyObject>();
            var sqlCommandCreator = new SqlCommandCreator();
            try
            {
                var command = sqlCommandCreator.Create(GetConnection(), TableNamesAccessor.SpGetParentForObjectListProcedureName, GetConfiguration().CoreConfiguration.MatchingSettings.SqlCalculateRequiredAttributesCommandTimeout);
                command.CommandType = CommandType.StoredProcedure;
                SqlCommandCreator.AddSqlParameter(command, "@sitIDsList", SqlDbType.Structured, ConvertIdsToTable(classificationObjects));
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        parents.Add(ExtractParentFromParentCollection(reader));
                    }
                }
            }
            finally
            {
                sqlCommandCreator.Dispose();
            }
            return parents;
        }

        /// <summary>
        /// Each cast needs the matching column type: ObjectPath string, monitoring plan id Guid,
        /// ObjectID int; a DBNull value in any of them throws InvalidCastException.
        /// </summary>
        private SharePointSiteCollectionObject ExtractSharePointSiteCollectionObject(IDataRecord reader)
        {
            return new SharePointSiteCollectionObject
                   {
                       ObjectPath = (string) reader[DataObjectsSqlDataRecordFields.SqlObjectPathField],
                       MonitoringPlanId = (Guid) reader[DataObjectsSqlDataRecordFields.SqlRecordsMonitoringPlanId],
                       ItemId = (int) reader[SharePointDataObjectsSqlDataRecordFields.SqlObjectIdField]
                   };
        }

        /// <summary>
        /// Both columns must be non-null; the object id is read as a Guid and the path as a string.
        /// </summary>
        private SharePointSitPathObject ExtractObjectPath(SqlDataReader reader)
        {
            return new SharePointSitPathObject
                   {
                       ObjectGuid = (Guid)reader[DataObjectsSqlDataRecordFields.SqlRecordsArchiveObjectIdFieldName],
                       ObjectPath = (string)reader[DataObjectsSqlDataRecordFields.SqlObjectPathField],
                   };
        }

        /// <summary>
        /// A DBNull parent column maps to Guid.Empty, so Guid.Empty marks rows without a parent;
        /// the object id and item type must be non-null.
        /// </summary>
        private SharePointSitParentObject ExtractParentObject(SqlDataReader reader)
        {
            return new SharePointSitParentObject
                   {
                       ObjectGuid = (Guid)reader[DataObjectsSqlDataRecordFields.SqlRecordsArchiveObjectIdFieldName],
                       ParentGuid = reader[DataObjectsSqlDataRecordFields.SqlRecordsArchiveParentIdFieldName] != DBNull.Value? (Guid)reader[DataObjectsSqlDataRecordFields.SqlRecordsArchiveParentIdFieldName] : Guid.Empty,
                       ObjectType = (string)reader[DataObjectsSqlDataRecordFields.SqlRecordsArchiveItemTypeFieldName],
                   };
        }

        /// <summary>
        /// Expects every row to carry a parent id; a DBNull parent makes the Guid cast throw
        /// InvalidCastException.
        /// </summary>
        private SharePointParentDependencyObject ExtractParentFromParentCollection(SqlDataReader reader)
        {
            return new SharePointParentDependencyObject()
                   {
                       ObjectGuid = (Guid)reader[DataObjectsSqlDataRecordFields.SqlRecordsArchiveObjectIdFieldName],
                       ParentGuid = (Guid)reader[DataObjectsSqlDataRecordFields.SqlRecordsArchiveParentIdFieldName]
                   };
        }

        private ILogWriter GetLogWriter()
        {
            return _logWriter;
        }

        private int GetDatabaseProductCode()
        {
            return _databaseProductCode;
        }

        private SqlConnection GetConnection()
        {
            return _connection;
        }

        /// <summary>
        /// Called only from the constructor; every read then shares this one connection.
        /// </summary>
        private void SetConnection(SqlConnection connection)
        {
            _connection = connection;
        }

        private DataDiscoveryConfiguration GetConfiguration()
        {
            return _configuration;
        }

        private void SetConfiguration(DataDiscoveryConfiguration configuration)
        {
            _configuration = configuration;
        }

        private ICancellationSource GetCancellationSource()
        {
            return _cancellationSource;
        }

        private void SetCancellationSource(ICancellationSource cancellationSource)
        {
            _cancellationSource = cancellationSource;
        }

        /// <summary>
        /// Passes the records archive alias twice, as format arguments 0 and 1, then the database
        /// product code as argument 2.
        /// </summary>
        private string BuildSiteCollectionQuery()
        {
            return string.Format(SharePointGetSiteCollectionObjectsFormatString, SharePointSqlDataReaderConsts.RecordsArchiveTableAlias, SharePointSqlDataReaderConsts.RecordsArchiveTableAlias, GetDatabaseProductCode());
        }

        /// <summary>
        /// Builds a one-column Guid table named IDList, one row per input object in input order;
        /// duplicates stay as separate rows.
        /// </summary>
        private DataTable ConvertIdsToTable(IEnumerable<SharePointDataClassificationObject> input)
        {
            // The invariant culture keeps the table independent of the thread's culture settings.
            DataTable table = new DataTable("IDList") { CaseSensitive = true, Locale = CultureInfo.InvariantCulture };

            DataColumn column = new DataColumn();
            column.DataType = typeof(Guid);
            // The column takes the archive object id field name, the same name the Extract helpers
            // read back from result rows.
            column.ColumnName = DataObjectsSqlDataRecordFields.SqlRecordsArchiveObjectIdFieldName;
            table.Columns.Add(column);

            foreach (var classificationObject in input)
            {
                var row = table.NewRow();
                // ObjectId is stored in a Guid column, so each value must be convertible to Guid
                // when the row is filled.
                row[DataObjectsSqlDataRecordFields.SqlRecordsArchiveObjectIdFieldName] = classificationObject.ObjectId;
                table.Rows.Add(row);
            }

            return table;
        }
    }
}
