using System;
using System.Linq;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureAd.StateInTime;
using System.Data;
using System.IO;
using Ellavan.O365.AzureAd.GraphApiLogons;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAdAuditDataModel;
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

        [Fact]
        public void LogonFile_WrittenUnderItsOwnName_IsFoundByTheRepository()
        {
            var dir = Path.Combine(Path.GetTempPath(), "p102logons_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var file = LogonFile.Create(1600000000000, 1600000060000);
                File.WriteAllText(Path.Combine(dir, file.FileName), string.Empty);

                Assert.Equal(file.MaxSignInDateTime, new LogonRepositoryManager(dir).GetLastesLogonTime());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void GroupMembershipRow_KeepsTreeIdLeftAndRightInTheirOwnColumns()
        {
            var item = new ItemEntity();
            typeof(ItemEntity).GetProperty("Session").SetValue(item, new SessionEntity());
            var entity = new GroupMembershipEntity { ObjectId = Guid.NewGuid(), TreeId = 7, Left = 1, Right = 4, DisplayName = "Sales", GroupType = 1 };
            typeof(StateInTimeEntity).GetProperty("Item").SetValue(entity, item);
            var storage = new GroupMembershipEntityStorage(null);

            storage.Attach(entity);

            DataRow row = storage.GetData().Single().Rows[0];
            Assert.Equal(7L, row["TreeId"]);
            Assert.Equal(1L, row["Left"]);
            Assert.Equal(4, row["Right"]);
        }

        // 102's copy of a change (AzureAdChangeServices.Copy, which its event matching uses) goes through the
        // XML serializer: a change with an object property (as OriginationProcessor adds one) is copied whole.
        [Fact]
        public void ChangeCopy_KeepsObjectPropertiesAndDetails()
        {
            var change = new AzureAdChange { Name = "Sales", Action = ActionType.Modified };
            var property = new ChangeObjectProperty("Origination");
            property.Values.Add("MsGraph");
            change.ObjectProperties.Add(property);
            var detail = new AzureAdChangeDetail { PropertyName = "DisplayName" };
            detail.CurrentValues.Add(new AzureAdValue("Sales"));
            change.ChangeDetails.Add(detail);

            var copy = (AzureAdChange)typeof(TeamsJsonParser).Assembly
                .GetType("Ellavan.O365.AzureAd.AzureAdChangeServices", true)
                .GetMethod("Copy").Invoke(null, new object[] { change });

            Assert.NotSame(change, copy);
            Assert.Equal("Origination", copy.ObjectProperties.Single().Key);
            Assert.Equal(new[] { "MsGraph" }, copy.ObjectProperties.Single().Values);
            Assert.Equal("Sales", copy.ChangeDetails.Single().CurrentValues.Single().Value);
        }

        [Fact]
        public void DeviceProperties_NameAndValueBecomeDeviceFields()
        {
            string content = "[{\"ModifiedProperties\":[{\"Key\":\"DeviceProperties\",\"Value\":\"{\\\"Name\\\":\\\"OS\\\",\\\"Value\\\":\\\"Windows10\\\"}\"}]}]";

            var e = MaapiAzureAdConverter.ConvertToEvents(content).Single();

            Assert.Equal("Windows10", e.Properties.Single(p => p.Name == "OS_Value").CurrentValue.Single());
        }
    }
}
