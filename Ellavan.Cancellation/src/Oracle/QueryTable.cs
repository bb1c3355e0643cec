/*
 * Runs one fixed query through an IConnectionHelper and turns each result row into a TableRow that
 * looks values up by column name.
 */
using System.Collections.Generic;

namespace Ellavan.Cancellation.Oracle
{
    internal class QueryTable
    {
        private readonly Dictionary<string, int> _columns;
        private readonly string _query;

        internal QueryTable(string tableQuery, IList<string> tableColumns)
        {
            _query = tableQuery;
            _columns = new Dictionary<string, int>(tableColumns.Count);
            for (var i = 0; i < tableColumns.Count; i++)
            {
                // Column i of each row is found under tableColumns[i]; a repeated name makes
                // Dictionary.Add throw ArgumentException.
                _columns.Add(tableColumns[i], i);
            }
        }

        /// <summary>
        /// Lazy: the query runs only when enumeration starts, and the reader is disposed when
        /// enumeration ends or stops early.
        /// </summary>
        internal IEnumerable<TableRow> GetRows(IConnectionHelper connectionHelper)
        {
            using (var reader = connectionHelper.GetQueryResult(_query))
            {
                foreach (var row in reader)
                {
                    yield return GetTableRow(row);
                }
            }
        }

        private TableRow GetTableRow(IList<object> row)
        {
            return new TableRow(row, _columns);
        }
    }
}
