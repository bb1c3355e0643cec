/*
 * Holds the ADO.NET invariant name of the SQL Server client provider as a compile-time constant.
 */
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    public static class SQLProvider
    {
        public const string sProvider = "System.Data.SqlClient";
    }
}
