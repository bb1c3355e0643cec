using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Ellavan.CommonAPI.Interfaces;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Gives each object the classes of the files stored beneath it: the distinct classes of the
    /// file objects whose path starts with the object's path and a separator.
    /// </summary>
    internal class DataDiscoveryNestedObjectsCategoriesReader
    {
        private readonly DataDiscoveryConfiguration _configuration;
        private readonly ICancellationSource _cancellationSource;
        private readonly SqlConnection _connection;
        private readonly IDataDiscoveryTableNamesAccessor _tableNames;
        private readonly ILogWriter _logWriter;
        private readonly IDcObjectTypesQueryBuilder _typesQueryBuilder;

        public DataDiscoveryNestedObjectsCategoriesReader(DataDiscoveryConfiguration configuration, ICancellationSource cancellationSource,
            SqlConnection connection, IDataDiscoveryTableNamesAccessor tableNames, ILogWriter logWriter, IDcObjectTypesQueryBuilder typesQueryBuilder)
        {
            _configuration = configuration;
            _cancellationSource = cancellationSource;
            _connection = connection;
            _tableNames = tableNames;
            _logWriter = logWriter;
            _typesQueryBuilder = typesQueryBuilder;
        }

        private string Query =>
            $"SELECT DISTINCT r.[{DataClassificationTableNames.DCRClassIDColumnName}] " +
            $"FROM [{_tableNames.DataObjectReferencesTableName}] r INNER JOIN [{_tableNames.DataObjectsTableName}] o " +
            $"ON o.[{DataClassificationTableNames.DCObjectIdColumnName}] = r.[{DataClassificationTableNames.DCRObjectIDColumnName}] " +
            $"WHERE o.[{DataClassificationTableNames.DCTypeColumnName}] IN ({_typesQueryBuilder.FileTypesQuery()}) " +
            $"AND o.[{DataClassificationTableNames.DCObjectPathColumnName}] LIKE @prefix ESCAPE '!'";

        public IEnumerable<DataClassificationObject> ReadCategories(IEnumerable<DataClassificationObject> dataObjects)
        {
            var result = new List<DataClassificationObject>();
            foreach (var dataObject in dataObjects)
            {
                if (_cancellationSource.IsCancellationRequested)
                {
                    break;
                }
                dataObject.Classifications = ReadClasses(dataObject.PageUrl);
                result.Add(dataObject);
            }
            _logWriter.TraceVerbose($"Nested categories read for {result.Count} objects");
            return result;
        }

        private List<int> ReadClasses(string path)
        {
            var classes = new List<int>();
            using (var commandCreator = new SqlCommandCreator())
            {
                var command = commandCreator.Create(_connection, Query, _configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout);
                SqlCommandCreator.AddSqlParameter(command, "@prefix", SqlDbType.NVarChar, LikePrefix(path));
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        classes.Add((int)reader[0]);
                    }
                }
            }
            return classes;
        }

        /// <summary>
        /// The path with LIKE's wildcards escaped, followed by a path separator and anything.
        /// </summary>
        public static string LikePrefix(string path)
        {
            var trimmed = (path ?? string.Empty).TrimEnd('\\', '/');
            var escaped = new string(trimmed.SelectMany(c => c == '!' || c == '%' || c == '_' || c == '[' ? new[] { '!', c } : new[] { c }).ToArray());
            return escaped + "[\\/]%";
        }
    }
}
