/*
 * Writes snapshot objects to SQLite. Each object gives one row in an object table whose columns
 * are the scheme's alias keys. Every property not already covered by a column gives one row in a
 * property-value table, which refers to a name table by id. Append checks the
 * DatabaseTransaction's size before each object, and Commit commits it. Property ids and name ids
 * come from counters kept per instance, and each name is cached after its first insert. An
 * optional handler receives each object after its rows are written.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.SitServiceWorkflow;
using Ellavan.Common.StateInTimeUpload;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

internal sealed class SqliteSnapshotUploader : ISnapshotUploader
{
    private readonly SQLiteConnection _connection;
    /// <summary>
    /// Created with ReadCommitted isolation; its size cleanup is called once per appended object.
    /// </summary>
    private readonly DatabaseTransaction _transactionHolder;
    private readonly IConfObjectHandler _resting;
    private readonly string _sqlCommandInsert;
    private readonly SchemeDefinition _metaData;
    /// <summary>
    /// Property names the scheme maps to columns; properties with these names are left out of the
    /// property tables.
    /// </summary>
    private readonly HashSet<string> _metaMappedColumnsList;
    /// <summary>
    /// Alias keys, which are the object table's columns, compared case-insensitively.
    /// </summary>
    private readonly HashSet<string> _odsdaColumns;
    private readonly string _directoryServiceName;
    /// <summary>
    /// Both counters start at 0 and only grow, so ids are unique only within one uploader instance.
    /// </summary>
    private long _nextPropertyId;
    private long _nextPropertyNameId;

    public SqliteSnapshotUploader(SQLiteConnection connection, SchemeDefinition metaData, string directoryServiceName, IConfObjectHandler resting = null)
    {
        _connection = connection;
        _directoryServiceName = directoryServiceName;
        _metaData = metaData;
        _resting = resting;
        _transactionHolder = new DatabaseTransaction(connection, IsolationLevel.ReadCommitted, 1);
        _odsdaColumns = new HashSet<string>(metaData.GetAliases().Keys, StringComparer.OrdinalIgnoreCase);
        _metaMappedColumnsList = new HashSet<string>(metaData.GetPropertyNames(), StringComparer.OrdinalIgnoreCase);
        // The insert text is built once from the alias columns, and every Append reuses it with
        // fresh parameters.
        _sqlCommandInsert = SqlCommandConstructor.CreateCommandInsert(StringDecoder.GetString(67869796), _odsdaColumns);
    }

    public void Append(IConfRepObject confObject)
    {
        // Called once per object, before any of that object's rows are written.
        _transactionHolder.CleanupTransactionWhenExceedsMaxSize();
        InsertIntoSnapshotObjectTable(confObject);
        // The object row is written first and the property rows second. The resting handler runs
        // only if both succeed, because an exception from either one ends Append.
        InsertIntoPropertyTables(confObject);
        if (_resting != null)
            _resting.Process(confObject);
    }

    public void Append(HierarchicalData record)
    {
        // Hierarchical records are not accepted; only the IConfRepObject overload stores data.
        throw new NotSupportedException();
    }

    private void InsertIntoSnapshotObjectTable(IConfRepObject confObject)
    {
        using (var command = _connection.CreateCommand())
        {
            command.CommandText = _sqlCommandInsert;
            AddObjectProperties(confObject, command.Parameters);
            command.ExecuteNonQuery();
        }
    }

    private void AddObjectProperties(IConfRepObject confObject, SQLiteParameterCollection parameters)
    {
        // This cast requires every confObject to also implement IConfRepObjectInfo; otherwise it
        // throws InvalidCastException.
        var objectInfo = (IConfRepObjectInfo)confObject;
        // Each alias column adds its own parameters. Several columns get special conversions, and
        // one column is matched and skipped.
        foreach (string column in _metaData.GetAliases().Keys)
        {
            if (column.Equals(StringDecoder.GetString(67864771), StringComparison.OrdinalIgnoreCase))
            {
                // Wrapped in new Guid so that the parameter carries a Guid value.
                parameters.AddWithValue(StringDecoder.GetString(67869802), new Guid(objectInfo.ObjectGUID));
            }
            else if (column.Equals(Constants.AD.ObjectType, StringComparison.OrdinalIgnoreCase))
            {
                parameters.AddWithValue(StringDecoder.GetString(67869764), objectInfo.ObjectType);
            }
            else if (column.Equals(StringDecoder.GetString(67864786), StringComparison.OrdinalIgnoreCase))
            {
                // An empty SID is stored as null, not as an empty string.
                parameters.AddWithValue(StringDecoder.GetString(67869777), string.IsNullOrEmpty(objectInfo.ObjectSid) ? null : objectInfo.ObjectSid);
            }
            else if (column.Equals(StringDecoder.GetString(67865494), StringComparison.OrdinalIgnoreCase))
            {
                IConfRepPropertyValue propertyValue;
                if (TryGetProperty(StringDecoder.GetString(67865494), confObject, out propertyValue))
                    parameters.AddWithValue(StringDecoder.GetString(67869728), StringHasher.GetHash(propertyValue.Value));
                else
                    parameters.AddWithValue(StringDecoder.GetString(67869728), DBNull.Value);
            }
            else if (column.Equals(StringDecoder.GetString(67865721), StringComparison.OrdinalIgnoreCase))
            {
                var value = GetPropertyValue(StringDecoder.GetString(67865721), confObject);
                // A string value is parsed to Int32, so "512" becomes 512. Non-string values,
                // including DBNull for a missing property, pass through unchanged. A non-numeric
                // string throws FormatException.
                parameters.AddWithValue(StringDecoder.GetString(67869758), value is string ? (object)Convert.ToInt32(value) : value);
            }
            else if (column.Equals(StringDecoder.GetString(67866272), StringComparison.OrdinalIgnoreCase))
            {
                var value = GetPropertyValue(StringDecoder.GetString(67866272), confObject);
                parameters.AddWithValue(StringDecoder.GetString(67869712), value is string ? (object)Convert.ToInt32(value) : value);
            }
            else if (column.Equals(StringDecoder.GetString(67868209), StringComparison.OrdinalIgnoreCase))
            {
                IConfRepPropertyValue propertyValue;
                // This column comes from the same property as the hashed column above, not from a
                // property with its own name.
                if (TryGetProperty(StringDecoder.GetString(67865494), confObject, out propertyValue))
                {
                    string path = null;
                    // A non-empty value gives the directory service name, then a separator string,
                    // then the value. An empty value leaves path null, and that null is still
                    // passed to the hasher.
                    if (!string.IsNullOrEmpty(propertyValue.Value))
                        path = _directoryServiceName + StringDecoder.GetString(67864685) + propertyValue.Value;
                    parameters.AddWithValue(StringDecoder.GetString(67869923), path);
                    parameters.AddWithValue(StringDecoder.GetString(67869950), StringHasher.GetHash(path));
                    // continue skips the DBNull pair below, which is written only when the
                    // property is missing.
                    continue;
                }
                parameters.AddWithValue(StringDecoder.GetString(67869923), DBNull.Value);
                parameters.AddWithValue(StringDecoder.GetString(67869950), DBNull.Value);
            }
            else if (!column.Equals(StringDecoder.GetString(67864941), StringComparison.OrdinalIgnoreCase))
            {
                if (column.Equals(Constants.AD.ObjectDN, StringComparison.OrdinalIgnoreCase))
                {
                    // The DN column takes its value from a property with a different name, not
                    // from the column's own name.
                    parameters.AddWithValue(StringDecoder.GetString(67869915), GetPropertyValue(StringDecoder.GetString(67868059), confObject));
                }
                else if (column.Equals(StringDecoder.GetString(67865702), StringComparison.OrdinalIgnoreCase)
                    || column.Equals(StringDecoder.GetString(67868043), StringComparison.OrdinalIgnoreCase))
                {
                    IConfRepPropertyValue propertyValue;
                    // For these two columns, a missing property gets a fixed default string
                    // instead of DBNull.
                    if (TryGetProperty(column, confObject, out propertyValue))
                        parameters.AddWithValue(StringDecoder.GetString(67869878) + column, propertyValue.Value);
                    else
                        parameters.AddWithValue(StringDecoder.GetString(67869878) + column, StringDecoder.GetString(67863358));
                }
                else
                {
                    // Dashes and spaces in column names are replaced by underscores in the
                    // parameter name, since parameter names cannot contain them.
                    parameters.AddWithValue(StringDecoder.GetString(67869878) + column.Replace('-', '_').Replace(' ', '_'), GetPropertyValue(column, confObject));
                }
            }
        }
    }

    /// <summary>
    /// Maps a property name to its name id, case-insensitively, so names that differ only in case
    /// share one id and one name row.
    /// </summary>
    private readonly Dictionary<string, long> SQLProps = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
    private void InsertIntoPropertyTables(IConfRepObject confObject)
    {
        foreach (IConfRepPropertyValue metaProp in confObject.PropertyValues)
        {
            // Properties already stored as object-table columns are not repeated here.
            if (_metaMappedColumnsList.Contains(metaProp.ObjectProperty.ObjectOriginalPropertyName))
                continue;

            // This also drops properties whose name is an alias key, so only properties that are
            // neither mapped nor aliased get rows.
            if (!_odsdaColumns.Contains(metaProp.ObjectProperty.ObjectOriginalPropertyName))
            {
                using (var command = _connection.CreateCommand())
                {
                    command.CommandText = LocalizedMessages.GetLocalizedText16();
                    // Post-increment: the row uses the current id, and then the counter moves on.
                    command.Parameters.AddWithValue("ID", _nextPropertyId++);
                    command.Parameters.AddWithValue("ObjectID", new Guid(((IConfRepObjectInfo)confObject).ObjectGUID));
                    command.Parameters.AddWithValue("NameID", GetPropertyNameId(((IConfRepPropertyInfo)metaProp).ObjectProperty.ObjectOriginalPropertyName));
                    command.Parameters.AddWithValue("PropValue", metaProp.Value);
                    command.ExecuteNonQuery();
                }
            }
        }
    }

    private long GetPropertyNameId(string propertyName)
    {
        long propertyNameId;
        // On a cache miss, the name row is inserted before the id is returned, so it is written
        // ahead of the value row that refers to it.
        if (!SQLProps.TryGetValue(propertyName, out propertyNameId))
        {
            propertyNameId = _nextPropertyNameId;
            // Example: the first three distinct names get ids 0, 1 and 2; a repeated name, in any
            // letter case, returns its cached id without another insert.
            SQLProps.Add(propertyName, _nextPropertyNameId++);
            using (var command = _connection.CreateCommand())
            {
                command.CommandText = LocalizedMessages.GetLocalizedText15();
                command.Parameters.AddWithValue("NameID", propertyNameId);
                command.Parameters.AddWithValue("PropName", propertyName);
                command.ExecuteNonQuery();
            }
        }
        return propertyNameId;
    }

    public void Commit()
    {
        // Delegates to the DatabaseTransaction created in the constructor.
        _transactionHolder.Commit();
    }

    private static bool TryGetProperty(string propertyName, IConfRepObject confObject, out IConfRepPropertyValue propertyValue)
    {
        // Scans the properties on every lookup and returns the first whose original name matches
        // case-insensitively; any later duplicates are ignored.
        propertyValue = ((IEnumerable<IConfRepPropertyValue>)confObject.PropertyValues).FirstOrDefault(
            p => string.Equals(((IConfRepPropertyInfo)p).ObjectProperty.ObjectOriginalPropertyName, propertyName, StringComparison.OrdinalIgnoreCase));
        return propertyValue != null;
    }

    private static object GetPropertyValue(string propertyName, IConfRepObject confObject)
    {
        IConfRepPropertyValue propertyValue;
        if (TryGetProperty(propertyName, confObject, out propertyValue))
            return propertyValue.Value;

        // Returns DBNull rather than null, so a missing property is written as SQL NULL when it is
        // used as a parameter value.
        return DBNull.Value;
    }
}
