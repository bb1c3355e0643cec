/*
 * Bulk writer contract: writes DataTables to named destinations through a connection string, under
 * a cancellation token.
 */
using System.Data;
using Ellavan.Common.SitLib.Utils;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    public interface IBulkCopyManager
    {
        void WriteToDatabase(string connectionString, DataTable[] Tables, string[] destinations, ICancellationToken ct);
    }
}
