/*
 * Three id source modes for imports: None, Increment or Explicit; the enum's default value is
 * None.
 */
using Catalogs.SQLProvider.Use;
using System.Data.SqlClient;
using Ellavan.Common.SitLib.Upload.DataBase.TimeoutManagement;
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;
using Ellavan.Common.SitLib.Utils;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    public enum IdSourceType { None, Increment, Explicit };
}
