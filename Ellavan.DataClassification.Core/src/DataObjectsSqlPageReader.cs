using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Ellavan.CommonAPI.Interfaces;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Reads the data objects whose PageId lies in (lowerRecord, higherRecord], limited to the
    /// supported sources (joined through the #SupportedPages table that
    /// DataDiscoverySupportedSourcesSqlTempTableReader fills in the same transaction).
    /// Any failure is rethrown as DataObjectsSqlPageReaderException, so a timeout can be retried
    /// with a smaller page.
    /// </summary>
    internal class DataObjectsSqlPageReader : IDataObjectsSqlPageReader
    {
        private readonly DataDiscoveryConfiguration _configuration;
        private readonly ICancellationSource _cancellation;
        private readonly SqlConnection _connection;
        private readonly IDataRecordConvertor _recordConvertor;
        private readonly List<DataClassificationObject> _supportedSources;
        private readonly IDcObjectTypesQueryBuilder _typesQueryBuilder;
        private readonly ILogWriter _logWriter;
        private readonly IDataObjectsSqlDataRecordFields _recordFields;

        public DataObjectsSqlPageReader(DataDiscoveryConfiguration configuration, ICancellationSource cancellation, SqlConnection connection,
            IDataRecordConvertor recordConvertor, IEnumerable<DataClassificationObject> supportedSources, IDcObjectTypesQueryBuilder typesQueryBuilder,
            ILogWriter logWriter, IDataObjectsSqlDataRecordFields recordFields)
        {
            _configuration = configuration;
            _cancellation = cancellation;
            _connection = connection;
            _recordConvertor = recordConvertor;
            _supportedSources = supportedSources.ToList();
            _typesQueryBuilder = typesQueryBuilder;
            _logWriter = logWriter;
            _recordFields = recordFields;
        }

        public HashSet<DataClassificationObject> ReadPage(int lowerRecord, int higherRecord)
            => Read(lowerRecord, higherRecord, string.Empty, command => { });

        /// <summary>
        /// Only classified objects whose categories changed after lastScan.
        /// </summary>
        public HashSet<DataClassificationObject> ReadPage(int lowerRecord, int higherRecord, DateTime lastScan)
            => Read(lowerRecord, higherRecord,
                " AND dc.dbo.DataObjects.DataClassificationStatus = @status AND dc.dbo.DataObjects.SensitiveCategoriesLastUpdated > @lastScan",
                command =>
                {
                    SqlCommandCreator.AddSqlParameter(command, "@status", SqlDbType.Int, (int)DataClassificationStatus.Classified);
                    SqlCommandCreator.AddSqlParameter(command, "@lastScan", SqlDbType.DateTime, lastScan);
                });

        public HashSet<DataClassificationObject> ReadPageToDelete(int lowerRecord, int higherRecord)
            => Read(lowerRecord, higherRecord,
                " AND dc.dbo.DataObjects.DataClassificationStatus = @status",
                command => SqlCommandCreator.AddSqlParameter(command, "@status", SqlDbType.Int, (int)DataClassificationStatus.ToDelete));

        private HashSet<DataClassificationObject> Read(int lowerRecord, int higherRecord, string condition, Action<SqlCommand> addParameters)
        {
            var result = new HashSet<DataClassificationObject>(new DataObjectStateEqualityComparer());
            try
            {
                var tempTableReader = new DataDiscoverySupportedSourcesSqlTempTableReader(_configuration, _cancellation, _connection,
                    transaction => ReadRows(transaction, lowerRecord, higherRecord, condition, addParameters, result), _logWriter);
                tempTableReader.Read(_supportedSources);
            }
            catch (Exception e)
            {
                throw new DataObjectsSqlPageReaderException(e);
            }
            return result;
        }

        private void ReadRows(SqlTransaction transaction, int lowerRecord, int higherRecord, string condition,
            Action<SqlCommand> addParameters, HashSet<DataClassificationObject> result)
        {
            var query =
                $"SELECT {_recordFields.ConvertTo()} FROM dc.dbo.DataObjects " +
                DataDiscoverySupportedSourcesSqlTempTableReader.SupportedSourcesQuery(_supportedSources) +
                $" WHERE dc.dbo.DataObjects.Type IN ({_typesQueryBuilder.FileTypesQuery()},{_typesQueryBuilder.FolderTypesQuery()})" +
                " AND dc.dbo.DataObjects.PageId > @lower AND dc.dbo.DataObjects.PageId <= @higher" + condition;

            using (var commandCreator = new SqlCommandCreator())
            {
                var command = commandCreator.Create(_connection, query, _configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout);
                command.Transaction = transaction;
                SqlCommandCreator.AddSqlParameter(command, "@lower", SqlDbType.Int, lowerRecord);
                SqlCommandCreator.AddSqlParameter(command, "@higher", SqlDbType.Int, higherRecord);
                addParameters(command);
                using (var reader = command.ExecuteReader())
                {
                    while (!_cancellation.IsCancellationRequested && reader.Read())
                    {
                        result.Add(_recordConvertor.ConvertTo(_configuration, reader, result.Count));
                    }
                }
            }
        }
    }
}
