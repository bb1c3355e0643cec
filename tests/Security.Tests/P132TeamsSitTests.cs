using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.SIT.Database;
using Ellavan.O365.Teams.SIT.Management;
using Ellavan.O365.Teams.Snapshots.AzureAD.Model;
using Ellavan.O365.Teams.Snapshots.SharePointOnline.Model;
using Xunit;
using SpoTeam = Ellavan.O365.Teams.Snapshots.SharePointOnline.Model.Team;

namespace Security.Tests
{
    /// <summary>
    /// 132 (Teams state-in-time upload): the snapshots of a session turned into the rows of the
    /// state-in-time tables, with the object types and properties a session registers first.
    /// </summary>
    public class P132TeamsSitTests
    {
        [Fact]
        public void Upload_TurnsBothSnapshotsIntoTableRows()
        {
            var db = new FakeDatabase();
            var bulk = new FakeBulk();
            var tables = new SessionTablesUploader(7, 100, 500, bulk);
            // The types a session registers (DbSessionManager.InitZeroSession).
            tables.AddObjectTypes(new[] { ObjectTypeNames.SITE, ObjectTypeNames.SITELIST, ObjectTypeNames.SITEDOCUMENT, ObjectTypeNames.SITEGROUP, ObjectTypeNames.PERMISSION }
                .ToDictionary(t => t, db.AddObjectType));
            var uploader = new SessionUploader(db, bulk, tables);
            var session = new Session(DateTime.Now, "s");

            var aad = new AzureAdSnapshot(session);
            foreach (var name in new[] { "Sales", "Legal" })
            {
                var team = new Ellavan.O365.Teams.Snapshots.AzureAD.Model.Team(Guid.NewGuid(), name, name + "@t.example");
                team.AddProperties(new[] { new StateProperty("Team.Visibility", "Private") { FriendlyName = "Visibility" } });
                aad.Teams[team.ObjectId] = team;
            }
            var user = new User(Guid.NewGuid()) { Name = "Ann", UPN = "ann@t.example" };
            user.AddProperties(new[] { new StateProperty("User.UserType", "Member") });
            aad.Users[user.ObjectId] = user;
            aad.TeamsMembership.Add(new TeamMembership(aad.Teams.Keys.First(), user.ObjectId) { Role = "x" });

            var spo = new SPOSnapshot(session);
            var spoTeam = new SpoTeam(Guid.NewGuid(), "Sales", "https://t.example/sites/sales", "orig", "sales@t.example");
            var doc = new Document(Guid.NewGuid(), "plan.docx", "https://t.example/sites/sales/Shared Documents/plan.docx", "A; B");
            var ann = new Principal(Guid.NewGuid(), "Ann", null, 1, 0);
            spoTeam.Documents.Add(1, doc);
            spoTeam.Permissions.Add(new Permission(Guid.NewGuid(), doc, ann, 3));
            spoTeam.Shareds.Add(new SharedBy(doc, ann));
            spo.Teams.Add(1, spoTeam);
            spo.Principals.Add(10, ann);
            spo.Ownerships.Add(new Ownership(spoTeam, ann));

            uploader.AddSnapshot(aad, "item");
            uploader.AddSnapshot(spo, "item");
            uploader.UploadSession(CancellationToken.None);

            // Each property name is registered once, however many objects carry it.
            Assert.Equal(new[] { "Team.Visibility", "User.UserType", "$URL", "OriginalId", "Email", "SPO.DLP.Core.SensitivityLabelOWSText" }, db.Properties);
            // 2 teams + 1 user; then team, document, permission, principal.
            Assert.Equal(7, bulk.Rows("Objects"));
            // 2 + 1 from AAD; SPO: original id, e-mail, URL and two labels.
            Assert.Equal(8, bulk.Rows("ObjectPropertyValues"));
            Assert.Equal(2, bulk.Rows("Memberships"));
            Assert.Equal(2, bulk.Rows("ACLs"));
            Assert.Equal(2, bulk.Rows("ACLsToObjects"));
            Assert.Equal(new[] { "Init", "End" }, bulk.Calls);
            Assert.Equal(2, db.Switched);
        }

        sealed class FakeBulk : IBulkDatabaseOperator
        {
            public readonly List<string> Calls = new List<string>();
            readonly Dictionary<string, int> rows = new Dictionary<string, int>();
            public int Rows(string table) => rows.TryGetValue(table, out var n) ? n : 0;
            public void InitBulkOperation() => Calls.Add("Init");
            public void EndBulkOperation() => Calls.Add("End");
            public void BulkSave(IEnumerable<DataTable> tables)
            {
                foreach (var t in tables)
                    rows[t.TableName] = Rows(t.TableName) + t.Rows.Count;
            }
            public void Dispose() { }
        }

        sealed class FakeDatabase : IDatabaseOperator
        {
            public readonly List<string> Properties = new List<string>();
            public int Switched;
            int next = 1;
            public int AddOrUpdateSession(DateTime sessionTime, string monitoringPlanName, Guid monitoringPlanId) => 7;
            public int AddItem(string name, int session) => next++;
            public int AddObjectProperty(string original, string friendly) { Properties.Add(original); return next++; }
            public int AddObjectType(string type) => next++;
            public int AddObjectSegment(string name, int sessionId) => next++;
            public DateTime? GetZeroSessionDateTime(string monitoringPlanName, Guid monitoringPlanId) => null;
            public int GetObjectsHighestId(int sessionId) => 0;
            public int GetObjectPropertyValuesHighestId(int sessionId) => 0;
            public IDictionary<int, string> GetSessionItems(Guid monitoringPlanId) => new Dictionary<int, string>();
            public void UpdateSessionDateTime(int sessionId, DateTime sessionDateTime) { }
            public void SwitchHiddenObjects(int sessionId, int itemId, string segmentName) => Switched++;
            public void DeleteHiddenObjects(int sessionId) { }
            public void DeleteZeroSession(string monitoringPlanName, Guid monitoringPlanId) { }
            public void DeleteItem(int itemId) { }
            public void Dispose() { }
        }
    }
}
