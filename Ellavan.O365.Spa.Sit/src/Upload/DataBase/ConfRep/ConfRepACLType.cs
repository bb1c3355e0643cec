/*
 * ACL kinds used on upload. With no explicit values they take 0 through 8 in declaration order, so
 * reordering or inserting members changes their numeric values.
 */
namespace Ellavan.O365.Spa.Sit.Upload.DataBase.ConfRep
{
    public enum ConfRepACLType
    {
        SpObjectPermissionLevel,
        SiteCollectionAdmins,
        SiteCollectionLock,
        ScDenyAddAndCustomizePages,
        DenyExternalAccessForTenant,
        DenyExternalAccessForSc,
        DenyExternalAccessByDomainForTenant,
        DenyExternalAccessByDomainForSc,
        DenyExternalAccessToO365GroupContent
    }
}
