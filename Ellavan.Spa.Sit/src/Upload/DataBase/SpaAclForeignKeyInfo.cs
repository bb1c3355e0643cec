using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Spa.Sit.Upload.DataBase.ConfRep;

namespace Ellavan.Spa.Sit.Upload.DataBase
{
    static class SpaAclForeignKeyInfo
    {
        /// <summary>
        /// These names must match the reporting database schema. PERMISSIONTYPEID is both the key
        /// of the type table and the foreign key in the permissions table.
        /// </summary>
        // 162's AclForeignKeyInfo (the one the bulk importer reads) takes the ACL types whose
        // subject or template is a conf object, not the permission tables' names this file gives;
        // which of this product's ACL types those are is not in the tree, so both lists are empty.
        // The names stay below, as the file gives them.
        public static AclForeignKeyInfo Info = new AclForeignKeyInfo(new int[0], new int[0]);

        private static readonly object SchemaNames = new
        {
            AclKeyColumnName = "ACLID",
            PermissionTypeTableName = "SPPERMISSIONTYPE",
            PermissionTypeKeyColumnName = "PERMISSIONTYPEID",
            PermissionTypeNameColumnName = "PERMISSIONTYPENAME",
            SPPermissionTypeTableName = "SPPERMISSIONS_PERMISSIONS",
            SPPermissionTypeForeignKeyColumnName = "PERMISSIONTYPEID",
            PermissionTypeOrgTableName = "SPPERMISSIONS_ORIGIN"
        };
    }
}
