using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Builds the queries that store the scan bounds (least and greatest classified file) as named
    /// properties: the names in the property names table, each value in the properties table.
    /// </summary>
    internal class DiscoveryScanWriterQueryBuilder
    {
        public const string LeastClassifiedPageIdProperty = "LeastClassifiedPageId";
        public const string LeastClassifiedDateTimeProperty = "LeastClassifiedDateTime";
        public const string GreatestClassifiedPageIdProperty = "GreatestClassifiedPageId";
        public const string GreatestClassifiedDateTimeProperty = "GreatestClassifiedDateTime";

        private readonly IDataDiscoveryTableNamesAccessor _tableNames;

        public DiscoveryScanWriterQueryBuilder(IDataDiscoveryTableNamesAccessor tableNames)
        {
            _tableNames = tableNames;
        }

        public IEnumerable<string> DeleteQueries()
        {
            yield return $"DELETE FROM [{_tableNames.DataObjectPropertiesTableName}]";
            yield return $"DELETE FROM [{_tableNames.DataObjectPropertyNamesTableName}]";
        }

        public IEnumerable<DiscoveryScanWriterQuery> InsertQueries(IDiscoveryScanInfo scanInfo)
        {
            yield return Insert(LeastClassifiedPageIdProperty, scanInfo.LeastClassifiedDataObject.PageId.ToString(CultureInfo.InvariantCulture));
            yield return Insert(LeastClassifiedDateTimeProperty, scanInfo.LeastClassifiedDataObject.ClassifyDateTime.ToString("o", CultureInfo.InvariantCulture));
            yield return Insert(GreatestClassifiedPageIdProperty, scanInfo.GreatestClassifiedDataObject.PageId.ToString(CultureInfo.InvariantCulture));
            yield return Insert(GreatestClassifiedDateTimeProperty, scanInfo.GreatestClassifiedDataObject.ClassifyDateTime.ToString("o", CultureInfo.InvariantCulture));
        }

        private DiscoveryScanWriterQuery Insert(string name, string value)
        {
            var names = _tableNames.DataObjectPropertyNamesTableName;
            var text =
                $"INSERT INTO [{names}] ([{DataClassificationTableNames.DCPropertyNamesNameColumnName}]) VALUES (@name); " +
                $"INSERT INTO [{_tableNames.DataObjectPropertiesTableName}] ([NameID], [{DataClassificationTableNames.DCPropertiesValueColumnName}]) " +
                $"SELECT [ID], @value FROM [{names}] WHERE [{DataClassificationTableNames.DCPropertyNamesNameColumnName}] = @name";
            return new DiscoveryScanWriterQuery(text,
                new SqlParameter("@name", SqlDbType.NVarChar, 256) { Value = name },
                new SqlParameter("@value", SqlDbType.NVarChar, 256) { Value = value });
        }
    }

    /// <summary>
    /// A query with the values it takes as parameters.
    /// </summary>
    internal sealed class DiscoveryScanWriterQuery
    {
        public DiscoveryScanWriterQuery(string text, params SqlParameter[] parameters)
        {
            Text = text;
            Parameters = parameters;
        }

        public string Text { get; }

        public SqlParameter[] Parameters { get; }
    }
}
