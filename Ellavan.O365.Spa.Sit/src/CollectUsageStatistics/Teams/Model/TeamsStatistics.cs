/*
 * Holds the Teams usage statistics types. AllTeamsStatistics is the reported shape, marked with
 * StatisticsValue names in the "UsageActivityFrame" group in the same way as the SharePoint
 * statistics, with nested counters and system information. TeamsCounters uses nullable counts so
 * values that were not set can be told apart from zero. CollectedTeamsStatistics is the immutable
 * result that TeamsStatisticsCollector returns, where -1 in a count marks a metric that was not
 * requested or could not be read.
 */
using Ellavan.Common.CollectorStatistics;
using Ellavan.O365.Spa.Core;

namespace Ellavan.O365.Spa.Sit.CollectUsageStatistics.Teams.Model
{
    [StatisticsRoot("DataCollectorCounters", "UsageActivityFrame")]
    public class AllTeamsStatistics
    {
        [StatisticsValue("ProductId", "UsageActivityFrame")]
        public string ProductId => ProductInfo.Get().SubProductCode.ToString();
        
        private string _monitoringPlan;
        [StatisticsValue("MonitoringPlan", "UsageActivityFrame")]
        public string ManagedObject { get => _monitoringPlan; set => _monitoringPlan = value; }
        
        private string _scopeItem;
        [StatisticsValue("ScopeItem", "UsageActivityFrame")]
        public string ItemId { get => _scopeItem; set => _scopeItem = value; }
        
        /// <summary>
        /// Starts as an empty instance, so a new object always has a counters object unless the
        /// setter replaces it.
        /// </summary>
        private TeamsCounters _teamsCounters = new TeamsCounters();
        [StatisticsValue("Counters", "UsageActivityFrame")]
        public TeamsCounters TeamsCounters { get => _teamsCounters; set => _teamsCounters = value; }
        
        private TeamsSystemInformation _teamsSystemInformation = new TeamsSystemInformation();
        [StatisticsValue("SystemInformation", "UsageActivityFrame")]
        public TeamsSystemInformation SystemInformation { get => _teamsSystemInformation; set => _teamsSystemInformation = value; }
    }

    public class TeamsCounters
    {
        /// <summary>
        /// Null means the value was never set, which is distinct from a real count of zero.
        /// </summary>
        private int? _totalUsersCount;
        [StatisticsValue("TotalUsers", "UsageActivityFrame")]
        public int? TotalUsers { get => _totalUsersCount; set => _totalUsersCount = value; }

        private int? _ownerUsersCount;
        [StatisticsValue("OwnerUsers", "UsageActivityFrame")]
        public int? OwnerUsers { get => _ownerUsersCount; set => _ownerUsersCount = value; }

        private int? _memberUsersCount;
        [StatisticsValue("MemberUsers", "UsageActivityFrame")]
        public int? MemberUsers { get => _memberUsersCount; set => _memberUsersCount = value; }

        private int? _guestUsersCount;
        [StatisticsValue("GuestUsers", "UsageActivityFrame")]
        public int? GuestUsers { get => _guestUsersCount; set => _guestUsersCount = value; }

        private int? _teamCount;
        [StatisticsValue("TeamCount", "UsageActivityFrame")]
        public int? TeamCount { get => _teamCount; set => _teamCount = value; }

        private int? _auditedFilesSize;
        [StatisticsValue("AuditedFilesSize_mb", "UsageActivityFrame")]
        public int? AuditedFilesSize { get => _auditedFilesSize; set => _auditedFilesSize = value; }
    }

    /// <summary>
    /// Plain counts with no nullability; InvalidCountValue (-1) takes the place of null for a
    /// metric that failed or was not requested.
    /// </summary>
    public class CollectedTeamsStatistics
    {
        /// <summary>
        /// Guests come first in the parameter list, unlike the property order, so positional calls
        /// must pass guests, members, owners.
        /// </summary>
        public CollectedTeamsStatistics(int allGuestsCount, int membersCount, int ownersCount)
        {
            MembersCount = membersCount;
            OwnersCount = ownersCount;
            AllGuestUsersCount = allGuestsCount;
        }

        public int AllGuestUsersCount { get; }
        public int MembersCount { get; }
        public int OwnersCount { get; }
    }
}
