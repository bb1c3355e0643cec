/*
 * Holds a non-empty column type list copied into an array. Null or empty input throws
 * ArgumentException, and the sequence is enumerated twice: once to count, once to copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions
{
    public class TableColumnsContainer
    {
        private readonly ColumnDataType[] tableHeader;
        public TableColumnsContainer(IEnumerable<ColumnDataType> values)
        {
            if ((values == null) || (values.Count() == 0))
                throw new ArgumentException();

            this.tableHeader = values.ToArray();
        }

        public ColumnDataType[] TableHeader
        {
            get { return tableHeader; }
        }
    }
}
