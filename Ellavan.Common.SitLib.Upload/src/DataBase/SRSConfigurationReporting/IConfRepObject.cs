/*
 * Base configuration object: settable GUID, name, path, SID and type strings, plus the session and
 * item it belongs to; IConfRepObject2 extends it.
 */
using Catalogs.SQLProvider.Use;
using System.Security.Principal;
using System.Security.AccessControl;

namespace Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting
{
    public interface IConfRepObject
    {
        string ObjectGUID { get; set; }
        string ObjectName { get; set; }

        string ObjectPath { get; set; }

        string ObjectSid { get; set; }

        string ObjectType { get; set; }

        IConfRepSession Session { get; set; }

        IConfRepItem Item { get; set; }
    }
}
