/*
 * Deadlock priorities valued -5, 0 and 5; an int cast gives numbers symmetric about Normal,
 * matching the int DeadlockPriority properties.
 */
using Catalogs.SQLProvider.Use;
using System.Data.SqlClient;
using Ellavan.Common.SitLib.Upload.DataBase.TimeoutManagement;
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;
using Ellavan.Common.SitLib.Utils;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    public enum DeadlockPriorityLevel { Low = -5, Normal = 0, High = 5 };
}
