/*
 * Extends the base configuration object with a read-only size and hidden flag;
 * IConfRepComputerObject builds on it.
 */
using System.Security.Principal;
using System.Security.AccessControl;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;

namespace Ellavan.Common.SitLib.Upload.DataBase.ConfRep
{
    public interface IConfRepObject2 : IConfRepObject
    {
        int Size { get; }
        bool Hidden { get; }
    }
}
