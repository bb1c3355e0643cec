/*
 * Computer-level configuration object contract: adds a settable computer name to the size and
 * hidden flag of IConfRepObject2.
 */
using Catalogs.SQLProvider.Use;
using System.Security.Principal;
using System.Security.AccessControl;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;

namespace Ellavan.Common.SitLib.Upload.DataBase.ConfRep
{
    public interface IConfRepComputerObject : IConfRepObject2
    {
        string ComputerName { get; set; }        
    }
}
