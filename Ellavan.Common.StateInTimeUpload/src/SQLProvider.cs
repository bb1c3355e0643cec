/*
 * Holds the SQL Server ADO.NET provider name in a writable static field.
 */
namespace Ellavan.Common.StateInTimeUpload
{
    public static class SQLProvider
    {
        public static string sProvider = "System.Data.SqlClient";
    }
}
