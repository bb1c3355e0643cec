using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Snapshots;
using Ellavan.O365.Teams.Snapshots.Sessions;
using Ellavan.O365.Teams.Snapshots.SharePointOnline;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 134 (Teams snapshots): which collected snapshots are newer than the ones already uploaded,
    /// the SharePoint Online snapshot archive read back into teams, documents and their access,
    /// and the CSV rows the Azure AD snapshot is stored in.
    /// </summary>
    public class P134TeamsSnapshotsTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "p134-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        [Fact]
        public void Sessions_NewOnlyWhileNewerThanTheUploadedOnes()
        {
            var storage = new SitSessionsStorage(folder);
            Directory.CreateDirectory(Path.Combine(folder, "Working", "item-1", "AzureAD", "2026-01-02-10-00-00"));
            Directory.CreateDirectory(Path.Combine(folder, "Working", "item-1", "SPO", "2026-01-01-09-00-00"));
            var items = new[] { "item-1", "item-2" };

            var first = storage.GetLatestSession(items);
            Assert.Equal(SessionState.New, first.State);
            Assert.Equal(new DateTime(2026, 1, 2, 10, 0, 0), first.SnapshotTime);
            Assert.Equal(SessionState.Empty, first.SessionsPerItem.Single(s => s.ItemId == "item-2").State);

            storage.SaveZeroSession(first);
            var uploaded = storage.GetLatestSession(items);
            Assert.Equal(SessionState.Old, uploaded.State);
            Assert.Equal(new DateTime(2026, 1, 2, 10, 0, 0), uploaded.LastUploadTime);

            Directory.CreateDirectory(Path.Combine(folder, "Working", "item-1", "SPO", "2026-01-03-08-00-00"));
            var next = storage.GetLatestSession(items).SessionsPerItem.Single(s => s.ItemId == "item-1");
            Assert.Equal(SessionState.Old, next.AzureAdSession.State);
            Assert.Equal(SessionState.New, next.SPOSession.State);
            Assert.Equal(SessionState.New, next.State);
        }

        [Fact]
        public void SpoSnapshot_LinksTeamFoldersToTheCommonTeamsAndPrincipals()
        {
            var teamId = Guid.NewGuid();
            var session = Archive("2026-01-02_10-00-00",
                ("common/team", "9;https://t.example/sites/sales;Sales;" + teamId + ";true;1;x;x;sales@t.example"),
                ("common/principal", "Ann;" + Guid.NewGuid() + ";x;10;1;0\nBob;" + Guid.NewGuid() + ";x;11;1;0"),
                ("common/teamOwner", "1;10"),
                ("1/teamsObject", "5;https://t.example/sites/sales/Shared Documents/plan.docx;plan.docx;" + Guid.NewGuid() + ";Confidential"),
                ("1/teamObjectSharedBy", "5;11"),
                ("1/effectivePermission", "10;1073741824;5"));

            var snapshot = new SPOSnapshotStorage(session).Load();

            var team = snapshot.Teams[1];
            Assert.Equal(teamId, team.ObjectId);
            Assert.Equal("sales@t.example", team.Email);
            Assert.Equal("Ann", snapshot.Ownerships.Single().Principal.Name);
            Assert.Same(team, snapshot.Ownerships.Single().Team);
            Assert.Equal("Bob", team.Shareds.Single().Principal.Name);
            Assert.Same(team.Documents[5], team.Shareds.Single().Document);
            var permission = team.Permissions.Single();
            Assert.Equal(1073741824, permission.Code);
            Assert.Same(team.Documents[5], permission.Document);
            Assert.Equal("Ann", permission.Principal.Name);
        }

        [Fact]
        public void SpoSnapshot_RefusesFoldersAndRowsItCannotPlace()
        {
            var common = new[]
            {
                ("common/team", "9;u;Sales;" + Guid.NewGuid() + ";true;1;x;x;e"),
                ("common/principal", ""),
                ("common/teamOwner", ""),
            };
            var unknownTeam = Archive("s1", common.Concat(new[] { ("sales/teamsObject", "") }).ToArray());
            Assert.Throws<TeamsCollectorException>(() => new SPOSnapshotStorage(unknownTeam).Load());

            var badId = Archive("s2", common.Concat(new[] { ("1/teamsObject", "five;u;n;" + Guid.NewGuid()), ("1/teamObjectSharedBy", ""), ("1/effectivePermission", "") }).ToArray());
            Assert.Throws<TeamsCollectorException>(() => new SPOSnapshotStorage(badId).Load());

            Assert.Throws<TeamsCollectorException>(() => new SPOSnapshotStorage(new Session(DateTime.Now, Path.Combine(folder, "none"))));
        }

        [Fact]
        public void Csv_RowsComeBackAsWritten()
        {
            var stream = new MemoryStream();
            using (var writer = new CsvWriter(new StreamWriter(stream, Encoding.UTF8, 1024, true), new[] { "Name", "Note", "Members", "Empty" }))
            {
                writer.WriteRow(new object[] { "Sales, EMEA", "say \"hi\"\nbye", new[] { "ann", "bob" }, null });
            }
            stream.Position = 0;

            using (var reader = new CsvStreamReader(stream))
            {
                Assert.Equal(new[] { "Name", "Note", "Members", "Empty" }, reader.ReadRow());
                var row = reader.ReadRow();
                Assert.Equal("Sales, EMEA", row[0]);
                Assert.Equal("say \"hi\"\nbye", row[1]);
                Assert.Equal(new[] { "ann", "bob" }, CsvHelper.CsvStringToArray(row[2]));
                Assert.Null(row[3]);
                Assert.Null(reader.ReadRow());
            }
        }

        Session Archive(string name, params (string Path, string Rows)[] files)
        {
            var sessionFolder = Path.Combine(folder, name);
            Directory.CreateDirectory(sessionFolder);
            using (var zip = ZipFile.Open(Path.Combine(sessionFolder, name + ".zip"), ZipArchiveMode.Create))
            {
                foreach (var file in files)
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(file.Path).Open()))
                    {
                        writer.WriteLine("header");
                        if (file.Rows.Length > 0)
                            writer.WriteLine(file.Rows);
                    }
                }
            }
            return new Session(DateTime.Now, sessionFolder);
        }

        [Fact]
        public void Sessions_EmptyWhileNothingWasCollected()
        {
            // A new plan: no Working folder yet, so the upload is postponed, not failed.
            var session = new SitSessionsStorage(folder).GetLatestSession(new[] { "item-1" });

            Assert.Equal(SessionState.Empty, session.State);
            Assert.Equal(SessionState.Empty, session.SessionsPerItem.Single().State);
        }

        [Fact]
        public void SpoSnapshot_ShortTeamRowIsReportedAsInvalidData()
        {
            // Five columns, the least the reader asks for, but no team key in the sixth.
            var session = Archive("s3",
                ("common/team", "9;https://t.example/sites/sales;Sales;" + Guid.NewGuid() + ";true"),
                ("common/principal", ""),
                ("common/teamOwner", ""));

            var error = Assert.Throws<TeamsCollectorException>(() => new SPOSnapshotStorage(session).Load());
            Assert.Contains("common/team", error.Message);
        }
    }
}
