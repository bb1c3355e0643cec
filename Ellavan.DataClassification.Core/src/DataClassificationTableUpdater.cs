using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Ellavan.CommonAPI.Interfaces;
using T = Ellavan.DataClassification.Core.DataClassificationTableNames;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Finishes an incremental upload in the data objects tables. Rows written by it stay hidden
    /// (Hidden = 1) until Update: then the earlier rows of the same paths are removed and the new
    /// ones shown. UpdateToDelete removes the rows of deleted paths with their class references.
    /// </summary>
    public class DataClassificationTableUpdater
    {
        private readonly DataDiscoveryConfiguration _configuration;
        private readonly ICancellationSource _cancellationSource;
        private readonly SqlConnection _connection;
        private readonly IDataDiscoveryTableNamesAccessor _tableNames;
        private readonly ILogWriter _logWriter;

        public DataClassificationTableUpdater(DataDiscoveryConfiguration configuration, ICancellationSource cancellationSource,
            SqlConnection connection, IDataDiscoveryTableNamesAccessor tableNames, ILogWriter logWriter)
        {
            _configuration = configuration;
            _cancellationSource = cancellationSource;
            _connection = connection;
            _tableNames = tableNames;
            _logWriter = logWriter;
        }

        private string Objects => _tableNames.DataObjectsTableName;

        private string References => _tableNames.DataObjectReferencesTableName;

        private string ObjectsOfPath(string hidden) =>
            $"SELECT [{T.DCObjectIdColumnName}] FROM [{Objects}] WHERE [{T.DCObjectPathColumnName}] = @path AND [{T.DCHiddenColumnName}] = {hidden}";

        private string ReplaceQuery =>
            $"DELETE FROM [{References}] WHERE [{T.DCRObjectIDColumnName}] IN ({ObjectsOfPath("0")}); " +
            $"DELETE FROM [{Objects}] WHERE [{T.DCObjectIdColumnName}] IN ({ObjectsOfPath("0")}); " +
            $"UPDATE [{References}] SET [{T.DCRHiddenColumnName}] = 0 WHERE [{T.DCRObjectIDColumnName}] IN ({ObjectsOfPath("1")}); " +
            $"UPDATE [{Objects}] SET [{T.DCHiddenColumnName}] = 0 WHERE [{T.DCObjectPathColumnName}] = @path AND [{T.DCHiddenColumnName}] = 1";

        private string DeleteQuery =>
            $"DELETE FROM [{References}] WHERE [{T.DCRObjectIDColumnName}] IN " +
            $"(SELECT [{T.DCObjectIdColumnName}] FROM [{Objects}] WHERE [{T.DCObjectPathColumnName}] = @path); " +
            $"DELETE FROM [{Objects}] WHERE [{T.DCObjectPathColumnName}] = @path";

        public void Update(HashSet<DataClassificationPathCache> newDataObjects)
        {
            Run(ReplaceQuery, newDataObjects);
        }

        public void UpdateToDelete(HashSet<DataClassificationPathCache> newDataObjects)
        {
            Run(DeleteQuery, newDataObjects);
        }

        private void Run(string query, IEnumerable<DataClassificationPathCache> paths)
        {
            var count = 0;
            using (new TimeDiagnostic(_logWriter))
            {
                foreach (var path in paths)
                {
                    if (_cancellationSource.IsCancellationRequested)
                    {
                        break;
                    }
                    using (var commandCreator = new SqlCommandCreator())
                    {
                        var command = commandCreator.Create(_connection, query, _configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout);
                        SqlCommandCreator.AddSqlParameter(command, "@path", SqlDbType.NVarChar, path.Path);
                        command.ExecuteNonQuery();
                    }
                    count++;
                }
            }
            _logWriter.TraceInformation($"Data objects tables updated for {count} paths");
        }
    }
}
