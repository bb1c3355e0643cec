using System;
using System.Linq;
using Ellavan.O365.AzureActivityDataProvider.Teams;
using Ellavan.O365.AzureAdAuditDataModel;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 101 Ellavan.O365.AzureActivityDataProvider: matching of Teams changes with their Graph side.
    /// </summary>
    public class P101AzureActivityDataProviderTests
    {
        [Fact]
        public void GroupSubChange_NamesTheGroupInARemoveMemberChange_AndItIsReported()
        {
            var now = DateTime.UtcNow;
            var nestedGroup = Guid.NewGuid();
            var removal = new AzureAdChange
            {
                Action = ActionType.Modified,
                ObjectGuid = Guid.NewGuid(),
                ObjectType = "Group",
                ChangeId = Guid.NewGuid()
            };
            removal.Subject.ModificationTime = now;
            removal.TimeWrittenInfo.TimeWritten = now;
            var detail = new AzureAdChangeDetail { PropertyName = AzureAdChangeOperationHelper.MemberPropertyName };
            detail.PreviousValues.Add(new AzureAdValue(nestedGroup.ToString()));
            removal.ChangeDetails.Add(detail);
            var group = new AzureAdChange { ObjectType = "Group", ObjectGuid = nestedGroup, Name = "Sales", ChangeId = Guid.NewGuid() };
            var settings = new TeamsMatchingSettings { MatchingIntervalSeconds = 60, WaitMatchTimeSeconds = 3600 };

            var results = new AzureAdChangeMatchingManager(null, settings, now, now, now)
                .Match(new[] { removal }, new[] { group }).ToList();

            Assert.Equal("Sales", removal.ChangeDetails.Single().PreviousValues.Single().Value);
            Assert.Contains(results, r => r.Change == removal && r.Status == AzureAdChangeMatchingResultStatus.Report);
        }
    }
}
