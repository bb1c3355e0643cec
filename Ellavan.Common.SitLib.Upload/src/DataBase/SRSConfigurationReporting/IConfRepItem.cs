/*
 * Contract for an item with one settable name, referenced by configuration objects.
 */
using Catalogs.SQLProvider.Use;
using System.Security.Principal;
using System.Security.AccessControl;

namespace Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting
{
    public interface IConfRepItem
    {
        string Name { get; set; }
    }
}
