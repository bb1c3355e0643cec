/*
 * Lists the kinds of ACL entry, from direct and inherited permissions through ownership to special
 * categories, each with a DisplayName label. Seventeen members carry ConfRepExclude. The other
 * seven (17, 18, 19 and 22 through 25) do not. Numbers are set explicitly and skip 7, 15, 16, 20
 * and 21, so renumbering changes what any stored or cast integer maps to.
 */
namespace Ellavan.SQLA.Sit.Upload.DataBase.ConfRep
{
    public enum ConfRepACLType
    {
        /// <summary>
        /// Values 0 to 4 are direct grants and grants inherited from the server, database, schema
        /// and table/view/TVF levels.
        /// </summary>
        [ConfRepExclude]
        [DisplayName("Direct permissions")]
        DirectPermissions = 0,

        [ConfRepExclude]
        [DisplayName("Inherited from SQL Server")]
        InheritedFromServer = 1,

        [ConfRepExclude]
        [DisplayName("Inherited from Database")]
        InheritedFromDatabase = 2,

        [ConfRepExclude]
        [DisplayName("Inherited from Schema")]
        InheritedFromSchema = 3,

        [ConfRepExclude]
        [DisplayName("Inherited from Table/View/TVF")]
        InheritedFromTableOrViewOrTvf = 4,

        /// <summary>
        /// Ownership values 5, 6, 8 and 9 follow the server, schema and table/view/TVF levels, and
        /// DatabaseOwnership is a separate member at 10.
        /// </summary>
        [ConfRepExclude]
        [DisplayName("Ownership")]
        Ownership = 5,

        [ConfRepExclude]
        [DisplayName("Ownership Inherited from SQL Server")]
        OwnershipInheritedFromServer = 6,

        [ConfRepExclude]
        [DisplayName("Ownership Inherited from Schema")]
        OwnershipInheritedFromSchema = 8,

        [ConfRepExclude]
        [DisplayName("Ownership Inherited from Table/View/TVF")]
        OwnershipInheritedFromTableOrViewOrTvf = 9,

        [ConfRepExclude]
        [DisplayName("Database Ownership")]
        DatabaseOwnership = 10,

        [ConfRepExclude]
        [DisplayName("Privileged Server Roles")]        
        PrivilegedServerRoles = 11,

        [ConfRepExclude]
        [DisplayName("Privileged Database Roles")]
        PrivilegedDatabaseRoles = 12,

        [ConfRepExclude]
        [DisplayName("Connect SQL Server")]        
        ConnectServer = 13,

        [ConfRepExclude]
        [DisplayName("Connect Database")]        
        ConnectDb = 14,

        /// <summary>
        /// The members from here through ImplicitPublicRoleRights at 25 carry no ConfRepExclude.
        /// </summary>
        [DisplayName("Database read-only / restore mode")]        
        DbReadOnlyUpdateMode = 17,

        [DisplayName("User mapping")]        
        DbUserMapping = 18,

        [DisplayName("Global SQL Server Permissions")]        
        GlobalServerPermissions = 19,

        [DisplayName("Inherited from Master Database")]
        InheritedFromMasterDb = 22,

        [DisplayName("Special objects")]
        SpecialObjects = 23,

        [DisplayName("Sysadmin Metaobjects")]
        SysadminMetaobjects = 24,

        [DisplayName("Implicit public role rights")]
        ImplicitPublicRoleRights = 25,

        /// <summary>
        /// Values 26 to 28 are marked ConfRepExclude again, and the two Alter members are distinct
        /// from PrivilegedServerRoles (11) and PrivilegedDatabaseRoles (12).
        /// </summary>
        [ConfRepExclude]
        [DisplayName("Privileged Server Roles Alter Role")]
        PrivilegedServerRolesAlterRole = 26,

        [ConfRepExclude]
        [DisplayName("Privileged Database Roles Alter Any Role")]
        PrivilegedDatabaseRolesAlterAnyRole = 27,

        [ConfRepExclude]
        [DisplayName("Sysadmin Objects")]
        SysadminObjects = 28,
    }
}
