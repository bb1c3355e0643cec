/*
 * Internal contract that bulk-inserts a sequence of DataTables over a caller-supplied
 * SqlConnection, with a Cancel method.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Ellavan.DataClassification.Core
{
    internal interface ISqlBulkCopyDataWriter
    {
        void InsertBulkCopy(SqlConnection sqlConnection, IEnumerable<DataTable> dataTables);
        void Cancel();
    }
}
