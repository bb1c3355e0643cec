using System;
using System.Linq;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureAd.StateInTime;
using Xunit;

namespace Security.Tests
{
    public class P102AzureAdTests
    {
        [Fact]
        public void TeamsReply_IsReadIntoTeam_AndTeamWithoutGuidIdIsSkipped()
        {
            var id = Guid.NewGuid();
            JsonNode reply = JsonDeserializer.Deserialize(
                "{\"id\":\"" + id + "\",\"displayName\":\"Sales\",\"visibility\":\"private\",\"isArchived\":\"true\"," +
                "\"isMembershipLimitedToOwners\":\"oops\"," +
                "\"memberSettings\":{\"allowDeleteChannels\":false}," +
                "\"guestSettings\":{\"allowCreateUpdateChannels\":true}}").Single();

            Team team = TeamsJsonParser.Create(reply);

            Assert.Equal(id, team.ObjectId);
            Assert.Equal("Sales", team.DisplayName);
            Assert.True(team.IsArchived);
            // An unparsable flag falls back to its default; absent member flags default to true,
            // guest flags to false.
            Assert.False(team.IsMembershipLimitedToOwners);
            Assert.False(team.MemberSettings.AllowDeleteChannels);
            Assert.True(team.MemberSettings.AllowCreateUpdateChannels);
            Assert.True(team.GuestSettings.AllowCreateUpdateChannels);
            Assert.False(team.GuestSettings.AllowDeleteChannels);

            Assert.Null(TeamsJsonParser.Create(JsonDeserializer.Deserialize("{\"id\":\"not-a-guid\",\"displayName\":\"X\"}").Single()));
        }

        [Fact]
        public void SitItemName_StripsOnlyItsOwnTypeSuffix()
        {
            string full = SitDatabaseHelper.GetFullItemName("contoso.onmicrosoft.com");

            Assert.Equal("contoso.onmicrosoft.com", SitDatabaseHelper.GetOriginalItemName(full));
            Assert.Equal(full, SitDatabaseHelper.GetOriginalItemName(full, "OtherType"));
            Assert.Equal("plain name", SitDatabaseHelper.GetOriginalItemName("plain name"));
        }
    }
}
