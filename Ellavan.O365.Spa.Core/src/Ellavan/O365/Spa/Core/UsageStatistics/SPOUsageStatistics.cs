/*
 * Two mutable holders of usage figures for one host item key: SPOUsageStatistics keeps license,
 * site collection, audited file size and app auth values, and TeamsUsageStatistics keeps user,
 * team, file size and MFA values. The key is fixed at construction. Every figure is nullable,
 * stored exactly as passed in and replaceable later through its setter, so a null stays null until
 * a value is assigned.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.O365.Spa.Core.UsageStatistics
{
    public class SPOUsageStatistics
    {
        private readonly HostItemKey itemKey;
        private int? auditedFilesSize;
        private int? totalUserLicenses;
        private int? siteCollectionsCount;
        private bool? appAuthEnabled;

        /// <summary>
        /// Passes itemKey through Throw.IfNullElseReturn with its parameter name before storing it;
        /// the figures go through the property setters, which store them unchanged.
        /// </summary>
        public SPOUsageStatistics(HostItemKey itemKey, int? totalUserLicenses
            , int? siteCollectionsCount, int? auditedFilesSize, bool? appAuthEnabled)
        {
            this.itemKey = Throw.IfNullElseReturn(itemKey, nameof(itemKey));

            this.TotalUserLicenses = totalUserLicenses;
            this.SiteCollectionsCount = siteCollectionsCount;
            this.AuditedFilesSize = auditedFilesSize;
            this.AppAuthEnabled = appAuthEnabled;
        }

        public HostItemKey Item { get { return this.itemKey; } }

        public int? AuditedFilesSize { get { return this.auditedFilesSize; } set { this.auditedFilesSize = value; } }
        public int? TotalUserLicenses { get { return this.totalUserLicenses; } set { this.totalUserLicenses = value; } }
        public int? SiteCollectionsCount { get { return this.siteCollectionsCount; } set { this.siteCollectionsCount = value; } }
        public bool? AppAuthEnabled { get { return this.appAuthEnabled; } set { this.appAuthEnabled = value; } }
    }

    public class TeamsUsageStatistics
    {
        private readonly HostItemKey itemKey;
        private int? allUsers;
        private int? ownerUsers;
        private int? memberUsers;
        private int? guestUsers;
        private int? teamCount;
        private int? totalFileSize;
        private bool? isMfaEnabled;

        /// <summary>
        /// Same pattern as SPOUsageStatistics: the key is checked, then each figure is set through
        /// its property; no code ties AllUsers to the owner, member and guest counts.
        /// </summary>
        public TeamsUsageStatistics(HostItemKey itemKey, int? allUsers, int? ownerUsers, int? memberUsers, int? guestUsers, int? teamCount, int? totalFileSize, bool? isMfaEnabled)
        {
            this.itemKey = Throw.IfNullElseReturn(itemKey, nameof(itemKey));

            this.AllUsers = allUsers;
            this.OwnerUsers = ownerUsers;
            this.MemberUsers = memberUsers;
            this.GuestUsers = guestUsers;
            this.TeamCount = teamCount;
            this.TotalFileSize = totalFileSize;
            this.IsMfaEnabled = isMfaEnabled;
        }

        public HostItemKey Item { get { return this.itemKey; } }

        public int? AllUsers { get { return this.allUsers; } set { this.allUsers = value; } }
        public int? OwnerUsers { get { return this.ownerUsers; } set { this.ownerUsers = value; } }
        public int? MemberUsers { get { return this.memberUsers; } set { this.memberUsers = value; } }
        public int? GuestUsers { get { return this.guestUsers; } set { this.guestUsers = value; } }
        public int? TeamCount { get { return this.teamCount; } set { this.teamCount = value; } }
        public int? TotalFileSize { get { return this.totalFileSize; } set { this.totalFileSize = value; } }
        public bool? IsMfaEnabled { get { return this.isMfaEnabled; } set { this.isMfaEnabled = value; } }
    }
}
