/*
 * Bundles a configuration object with its ACL collection, its property values and a size; every
 * member is getter-only, though ICollection itself permits adding items.
 */
using System.Collections.Generic;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Collections;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;

namespace Ellavan.Common.SitLib.Upload.DataBase.ConfRep
{
    public interface IConfRepObjectValue2
    {
        IConfRepObject2 ConfRepObject { get; }
        ICollection<IConfRepSecurityValue2> AclCollection { get; }
        ICollection<IConfRepObjectPropertyValue> PropertyValues { get; }
        int Size { get; }
    }
}
