/*
 * Read-only pair of integer timeouts, one for connecting and one per operation.
 */
using Catalogs.SQLProvider.Use;
using System.Data.SqlClient;
using Ellavan.Common.SitLib.Utils;

namespace Ellavan.Common.SitLib.Upload.DataBase.TimeoutManagement
{
    public interface IDatabaseTimeout
    {
        int ConnectionTimeout { get; }
        int OperationTimeout { get; }
    }
}
