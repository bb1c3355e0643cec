/*
 * Names of the group membership table, its columns and the stored procedures used to merge
 * membership, list hosts and delete a host. ScanType is a fixed value kept alongside them. Keeping
 * every name in one place means a rename on the database side needs one edit here.
 */
namespace Ellavan.ADA.AicIntegration
{
    internal static class AicGroupMembershipSqlNames
    {
        #region tables procedures columns

        /// <summary>
        /// This is a data value, not the name of a database object like the other constants.
        /// </summary>
        public const string ScanType = "Active Directory";
        public const string MergeGroupMembershipProcedureName = "SA_Ellavan_MergeGroupMembership";
        public const string GroupMembershipTableName = "SA_Ellavan_GroupMembership";
        public const string GetHostsProcedureName = "SA_Ellavan_GetHosts";
        public const string DeleteHostProcedureName = "SA_Ellavan_DeleteHost";
        public const string GroupNameColumnName = "GroupName";
        public const string GroupSidColumnName = "GroupSid";
        public const string MemberNameColumnName = "MemberName";
        public const string MemberDisplayNameColumnName = "MemberDisplayName";
        public const string MemberSidColumnName = "MemberSid";
        public const string MemberTypeColumnName = "MemberType";
        public const string IsDisabledColumnName = "IsDisabled";
        public const string HostNameColumnName = "HostName";
        public const string ScanTimeColumnName = "ScanTime";
        public const string ScanTypeColumnName = "ScanType";

        #endregion
    }
}
