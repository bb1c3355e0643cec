/*
 * Single-method contract: Open takes no arguments and returns nothing.
 */
using System.Data.SqlClient;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    public interface IOpenConnectionOperation
    {
        void Open();
    }
}
