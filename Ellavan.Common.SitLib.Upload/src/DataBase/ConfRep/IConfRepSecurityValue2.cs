/*
 * One ACL: an integer type, an inherited flag, its security entries and a size, all getter-only;
 * IConfRepObjectValue2 collects these.
 */
using System.Collections.Generic;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Collections;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;

namespace Ellavan.Common.SitLib.Upload.DataBase.ConfRep
{
    public interface IConfRepSecurityValue2
    {
        int AclType { get; }

        bool Inherited { get; }

        ICollection<IConfRepSecurityEntry> SecurityEntries { get; }

        int Size { get; }
    }
}
