/*
 * Builds one static foreign key description for the SPO ACL kinds. Each ConfRepACLType member gets
 * exactly one block: a relation that pairs the type with itself, followed by the key columns of
 * that type's entity. Tenant-wide kinds leave ScId out of their keys, and the by-domain kinds add
 * Domain.
 */
using Ellavan.Common.SitLib.Upload.DataBase;
using Acl = Ellavan.O365.Spa.Sit.Upload.DataBase.ConfRep.ConfRepACLType;

namespace Ellavan.O365.Spa.Sit.Upload.DataBase
{
    static class SpoAclForeignKeyInfo
    {
        /// <summary>
        /// Set once when the class is initialized. Its lambda covers all nine ACL kinds in enum
        /// order through the builder ca.
        /// </summary>
        public static AclForeignKeyInfo Info = new AclForeignKeyInfo(ca =>
        {
            ca.Set(new AclRelation(Acl.SpObjectPermissionLevel, Acl.SpObjectPermissionLevel));
            // Only this kind also names a column, PermissionLevel, which is part of its own entity
            // key together with GrantLevel.
            ca.Entity(Acl.SpObjectPermissionLevel)
                .Column("PermissionLevel")
                .Key("TenantId", "ScId", "SpObjectId", "PrincipalId", "PermissionLevel", "GrantLevel");
            // This Key is called on the builder itself, not on the entity, and uses StateTimeId in
            // place of PermissionLevel and GrantLevel.
            ca.Key("TenantId", "ScId", "SpObjectId", "StateTimeId", "PrincipalId");

            ca.Set(new AclRelation(Acl.SiteCollectionAdmins, Acl.SiteCollectionAdmins));
            // Admins are keyed by tenant, site collection and PrincipalTypeId.
            ca.Entity(Acl.SiteCollectionAdmins).Key("TenantId", "ScId", "PrincipalTypeId");

            ca.Set(new AclRelation(Acl.SiteCollectionLock, Acl.SiteCollectionLock));
            // Apart from the builder-level key above, this is the only key that includes
            // StateTimeId.
            ca.Entity(Acl.SiteCollectionLock).Key("TenantId", "ScId", "StateTimeId");

            ca.Set(new AclRelation(Acl.ScDenyAddAndCustomizePages, Acl.ScDenyAddAndCustomizePages));
            ca.Entity(Acl.ScDenyAddAndCustomizePages).Key("TenantId", "ScId", "Value");

            ca.Set(new AclRelation(Acl.DenyExternalAccessForTenant, Acl.DenyExternalAccessForTenant));
            // Tenant-wide kind: the key is only TenantId and Value, with no ScId.
            ca.Entity(Acl.DenyExternalAccessForTenant).Key("TenantId", "Value");

            ca.Set(new AclRelation(Acl.DenyExternalAccessForSc, Acl.DenyExternalAccessForSc));
            ca.Entity(Acl.DenyExternalAccessForSc).Key("TenantId", "ScId", "Value");

            ca.Set(new AclRelation(Acl.DenyExternalAccessByDomainForTenant, Acl.DenyExternalAccessByDomainForTenant));
            // The tenant-wide by-domain variant adds Domain to the TenantId and Value key.
            ca.Entity(Acl.DenyExternalAccessByDomainForTenant).Key("TenantId", "Value", "Domain");

            ca.Set(new AclRelation(Acl.DenyExternalAccessByDomainForSc, Acl.DenyExternalAccessByDomainForSc));
            // The site collection by-domain variant uses the site collection deny-external key
            // plus Domain.
            ca.Entity(Acl.DenyExternalAccessByDomainForSc).Key("TenantId", "ScId", "Value", "Domain");

            ca.Set(new AclRelation(Acl.DenyExternalAccessToO365GroupContent, Acl.DenyExternalAccessToO365GroupContent));
            // Uses the same TenantId, ScId and Value key as the site collection deny-external
            // kind.
            ca.Entity(Acl.DenyExternalAccessToO365GroupContent).Key("TenantId", "ScId", "Value");
        });
    }
}
