/*
 * Three-way constraint-checking mode, On, Off or Auto, taken as the cc argument of
 * IBulkCopyManagerFactory.Create.
 */
using Catalogs.SQLProvider.Use;
using System.Data.SqlClient;
using Ellavan.Common.SitLib.Upload.DataBase.TimeoutManagement;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;


namespace Ellavan.Common.SitLib.Upload.DataBase
{
    public enum ConstraintCheck { On, Off, Auto };
}
