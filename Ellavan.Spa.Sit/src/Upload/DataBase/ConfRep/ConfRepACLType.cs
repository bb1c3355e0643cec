/*
 * The explicit int values fix each ACL kind's number, so renumbering or reordering the members
 * would change the integers that code using them sees.
 */
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Common;
using System.Data.SqlClient;

namespace Ellavan.Spa.Sit.Upload.DataBase.ConfRep
{
    // Access control list

    public enum ConfRepACLType : int
    {
        SpObjectPermissionLevel = 0,
        WebAppUserPolicy = 1,
        SiteCollectionAdmins = 2,
        AnonymousPolicy = 3,
        SiteCollectionLock = 4,
        WebAppUserPermissions = 5,
        FarmAdmin = 6,
        WebAppPoolAdmin = 7
    }
}
