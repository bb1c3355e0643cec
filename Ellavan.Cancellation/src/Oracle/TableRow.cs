/*
 * Wraps one result row with a shared name-to-index map so values can be fetched by column name; an
 * unknown name throws KeyNotFoundException.
 */
using System.Collections.Generic;

namespace Ellavan.Cancellation.Oracle
{
    internal class TableRow
    {
        private readonly IDictionary<string, int> _columns;
        private readonly IList<object> _row;
        internal TableRow(IList<object> row, IDictionary<string, int> columns)
        {
            _row = row;
            _columns = columns;
        }

        public object GetValue(string columnName)
        {
            return _row[_columns[columnName]];
        }
    }
}
