using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

/// <summary>
/// Database helpers class.
/// </summary>
static class SQLiteHelper
{
    // Shared database driver instance.
    private static readonly DbProviderFactory _dbProvider = SQLiteFactory.Instance;

    #region Create/Build 
    /// <summary>
    /// Creates a unified database connection string.
    /// </summary>
    /// <param name="dbPath">A database full path.</param>
    /// <returns>The database's connection string.</returns>
    public static string BuildConnectionString(string dbPath)
    {
        // A provider may return null here, and no connection string can be built in that case.
        DbConnectionStringBuilder connectionStringBuilder = _dbProvider.CreateConnectionStringBuilder();
        if (connectionStringBuilder == null)
        {
            throw new InvalidOperationException("Database connection string is not supported.");
        }

        connectionStringBuilder.Add(ResourceStrings.GetString(-1403111732), dbPath);
        // The value 3 is passed as an integer setting, next to the database path.
        connectionStringBuilder.Add(ResourceStrings.GetString(-1403111718), 3);

        return connectionStringBuilder.ConnectionString;
    } 
    #endregion

    #region Query
    /// <summary>
    /// Executes an SQL query without retrieving contents.
    /// </summary>
    /// <param name="connection">An open database connection to be used for execution.</param>
    /// <param name="queryText">The query executable text.</param>
    public static void ExecuteNonQuery(DbConnection connection, string queryText)
    {
        // An empty parameter array lets the overload below add nothing.
        ExecuteNonQuery(connection, queryText, new DbParameter[0]);
    }

    /// <summary>
    /// Executes an SQL query without retrieving contents.
    /// </summary>
    /// <param name="connection">An open database connection to be used for execution.</param>
    /// <param name="queryText">The query executable text.</param>
    /// <param name="queryParameters">The query executable parameters to avoid possible escape problems.</param>
    public static void ExecuteNonQuery(DbConnection connection, string queryText, DbParameter[] queryParameters)
    {
        using (var cmd = connection.CreateCommand())
        {
            cmd.CommandText = queryText;
            // AddRange throws if queryParameters is null, so callers pass an empty array instead.
            cmd.Parameters.AddRange(queryParameters);

            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Executed an SQL query and retrieve 2-dimension dataset as a filed name/value dictionary collection.
    /// </summary>
    /// <param name="connection">An open database connection to be used for retrieving data.</param>
    /// <param name="queryText">The query executable text.</param>
    /// <param name="queryParameters">The query executable parameters to avoid possible escape problems.</param>
    /// <returns>A filed name/value dictionary data collection.</returns>
    public static List<IDictionary<string, object>> QueryRows(DbConnection connection, string queryText, DbParameter[] queryParameters)
    {
        // The reader is declared outside so the using block below owns its disposal.
        DbDataReader reader = null;

        var result = new List<IDictionary<string, object>>();
        using (var cmd = connection.CreateCommand())
        {
            cmd.CommandText = queryText;
            cmd.Parameters.AddRange(queryParameters);

            var sqliteDataReader = cmd.ExecuteReader();

            reader = sqliteDataReader;
            using (reader)
            {
                while (reader.Read())
                {
                    // Create a set of values for each record.
                    IDictionary<string, object> fieldsValues = new Dictionary<string, object>(reader.FieldCount);
                    // Duplicate column names in one row overwrite each other, so the last column
                    // with that name wins.
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        string columnName = reader.GetName(i);
                        object columnValue = reader.GetValue(i);
                        // Database NULL values are stored as they come from the reader, not turned
                        // into null.
                        fieldsValues[columnName] = columnValue;
                    }

                    result.Add(fieldsValues);
                }
            }
        }

        // A query with no rows returns an empty list, never null.
        return result;
    } 
    #endregion

    #region Parameters
    /// <summary>
    /// Gets uniform query parameter.
    /// </summary>
    /// <param name="parameterName">Quiery parameter name.</param>
    /// <param name="parameterValue">Quiery parameter value.</param>
    /// <returns>Query parameter.</returns>
    public static DbParameter CreateParameter(string parameterName, object parameterValue)
    {
      // Uses the shared SQLite factory, so parameters match connections built by this class.
      return CreateParameter(_dbProvider, parameterName, parameterValue);
    }

    /// <summary>
    /// Gets uniform query parameter.
    /// </summary>
    /// <param name="provider">Database provider instance.</param>
    /// <param name="parameterName">Quiery parameter name.</param>
    /// <param name="parameterValue">Quiery parameter value.</param>
    /// <returns>Query parameter.</returns>
    public static DbParameter CreateParameter(DbProviderFactory provider, string parameterName, object parameterValue)
    {
        DbParameter parameter = provider.CreateParameter();
        if (parameter == null)
        {
            throw new InvalidOperationException("Database query parameter is not supported.");
        }

        // A provider-specific prefix is added, so callers pass the bare name and the query text
        // has to use the prefixed form.
        parameter.ParameterName = ResourceStrings.GetString(-1403056380) + parameterName;

        if (parameterValue == null)
        {
            // A null value is assigned as given, and the provider decides how it is sent.
            parameter.DbType = DbType.Object;
            parameter.Value = parameterValue;
        }
        else if (parameterValue is string)
        {
            parameter.DbType = DbType.String;
            parameter.Value = parameterValue;
        }
        else if (parameterValue is DateTime)
        {
            parameter.DbType = DbType.DateTime;
            // Store DateTime with a specific time mark
            parameter.Value = ((DateTime)parameterValue).AddMilliseconds(3.0);
        }
        else if (parameterValue is long)
        {
            parameter.DbType = DbType.Int64;
            parameter.Value = parameterValue;
        }
        else if (parameterValue is int)
        {
            parameter.DbType = DbType.Int32;
            parameter.Value = parameterValue;
        }
        else if (parameterValue is Guid)
        {
            parameter.DbType = DbType.Guid;
            parameter.Value = parameterValue;
        }
        else if (parameterValue is Enum)
        {
            // This branch comes after the int and long checks, because a boxed enum is neither of
            // those types.
            parameter.DbType = DbType.Int32;
            // The cast to int throws for a boxed enum whose underlying type is not int.
            parameter.Value = (int)parameterValue;
        }
        else if (parameterValue is byte[])
        {
            parameter.DbType = DbType.Binary;
            parameter.Value = (byte[])parameterValue;
        }
        else
        {
            // Any other type is passed through as Object, and the provider handles it.
            parameter.DbType = DbType.Object;
            parameter.Value = parameterValue;
        }

        return parameter;
    } 
    #endregion
}
