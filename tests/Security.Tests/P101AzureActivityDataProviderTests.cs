using System;
using System.IO;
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

        [Fact]
        public void UnpairedGraphChangeOnAStoredTeam_PastItsWaitTime_IsReported()
        {
            var now = DateTime.UtcNow;
            var dir = Path.Combine(Path.GetTempPath(), "p101teams_" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var storage = new TeamsRealTimeStorage(dir, null))
                {
                    var team = storage.Create(Guid.NewGuid());
                    team.UpdatePropertyValue("DisplayName", "Sales");
                    storage.Update(team);
                    storage.Commit();
                    var change = new AzureAdChange { Action = ActionType.Update, ObjectGuid = team.ObjectId, ObjectType = "Team", ChangeId = Guid.NewGuid() };
                    change.Subject.ModificationTime = now.AddHours(-2);
                    change.TimeWrittenInfo.TimeWritten = now.AddHours(-2);
                    var settings = new TeamsMatchingSettings { MatchingIntervalSeconds = 60, WaitMatchTimeSeconds = 3600 };

                    var result = new AzureAdChangeMatchingManager(storage, settings, now, now, now)
                        .Match(new AzureAdChange[0], new[] { change }).Single();

                    Assert.Same(change, result.Change);
                    Assert.Equal(AzureAdChangeMatchingResultStatus.Report, result.Status);
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
