/*
 * Turns one TeamsUsageStatistics record into the AllTeamsStatistics shape used for reporting. It
 * copies the item identifiers, the team and user counters and the MFA flag across, without
 * validating or summing anything.
 */
using Ellavan.O365.Spa.Core.UsageStatistics;
using Ellavan.O365.Spa.Sit.CollectUsageStatistics.Teams.Model;
using Ellavan.Spa.Common.Converter;

namespace Ellavan.O365.Spa.Sit.CollectUsageStatistics.Teams
{
    internal class TeamsStatisticsConverter : IConverter<TeamsUsageStatistics, AllTeamsStatistics>
    {
        public AllTeamsStatistics Convert(TeamsUsageStatistics statistics)
        {
            // Item.ContainerId becomes ManagedObject, AllUsers becomes TotalUsers and
            // TotalFileSize becomes AuditedFilesSize; the other counters keep their names.
            return new AllTeamsStatistics
            {
                ItemId = statistics.Item.ItemId,
                ManagedObject = statistics.Item.ContainerId,
                TeamsCounters = new TeamsCounters
                {
                    TeamCount = statistics.TeamCount,
                    TotalUsers = statistics.AllUsers,
                    AuditedFilesSize = statistics.TotalFileSize,
                    OwnerUsers = statistics.OwnerUsers,
                    MemberUsers = statistics.MemberUsers,
                    GuestUsers = statistics.GuestUsers
                },
                SystemInformation = new TeamsSystemInformation
                {
                    MFAEnabled = statistics.IsMfaEnabled
                }
            };
        }
    }
}
