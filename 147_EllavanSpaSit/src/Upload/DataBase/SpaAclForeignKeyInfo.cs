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
        public static AclForeignKeyInfo Info = new AclForeignKeyInfo(
            AclKeyColumnName: "ACLID",
            PermissionTypeTableName: "SPPERMISSIONTYPE",
            PermissionTypeKeyColumnName: "PERMISSIONTYPEID",
            PermissionTypeNameColumnName: "PERMISSIONTYPENAME",
            SPPermissionTypeTableName: "SPPERMISSIONS_PERMISSIONS",
            SPPermissionTypeForeignKeyColumnName: "PERMISSIONTYPEID",
            PermissionTypeOrgTableName: "SPPERMISSIONS_ORIGIN"
            );
    }
}
