using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Ellavan.ADA.ExchangeServer;
using Ellavan.Auditing.Services.Lists;
using Ellavan.Common.StateInTimeUpload;
using Ellavan.O365.AzureAd.MsGraph;
using Ellavan.O365.ExchangeAuditDataModel;
using Ellavan.O365.ExchangeOnline.AALEventProcessing;
using Ellavan.O365.ExchangeOnline.StateInTime;
using Ellavan.O365.MailboxPermissions;
using Ellavan.O365.MailboxPermissions.Snapshot;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 111 Ellavan.O365.ExchangeOnline: the permission snapshots that its state-in-time uploader picks
    /// (the last one whose metadata says Complete, as 114's permission and mailbox scans write it).
    /// </summary>
    public class P111ExchangeOnlineTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "p111-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        [Fact]
        public void Snapshots_AreListedBySession_AndOnlyACompleteOneIsTheLastComplete()
        {
            var sessions = new[] { new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2026, 1, 2, 0, 0, 0, DateTimeKind.Utc), new DateTime(2026, 1, 3, 0, 0, 0, DateTimeKind.Utc) };
            var states = new SnapshotState?[] { SnapshotState.Complete, SnapshotState.Failed, null };
            for (int i = 0; i < sessions.Length; i++)
            {
                var paths = new PermissionsSnapshotPathManager(folder, sessions[i]);
                Directory.CreateDirectory(paths.GetSnapshotDirectoryPath());
                if (states[i] != null)
                    new SnapshotMetadataManager(paths.GetSnapshotMetadataPath()).Save(new SnapshotMetadata { State = states[i].Value });
            }

            var snapshots = new PermissionsSnapshotManager(folder).Snapshots;

            // In session order; a snapshot without metadata (a scan still running or killed) is Undefined.
            Assert.Equal(sessions, snapshots.Select(s => s.Session.ToUniversalTime()));
            Assert.Equal(new[] { "Complete", "Failed", "Undefined" }, snapshots.Select(s => s.GetState().ToString()));
            Assert.Equal(sessions[0], snapshots.LastOrDefault(s => s.GetState() == SnapshotState.Complete).Session.ToUniversalTime());
        }

        [Fact]
        public void EventTypeList_ModifyEntry_GivesModified()
        {
            // The list file is not beside the tests, so its entries are put in place directly.
            var mapper = new AALEventMapper();
            typeof(AALEventMapper).GetField("_cmdletNameEventTypes", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(mapper, new ObjectNameContainer(new Dictionary<string, string> { { "Enable-Mailbox", "Modify" }, { "Enable-MailUser", "Add" } }));

            Assert.Equal(ActionType.Added, mapper.GetChangeType("Enable-MailUser"));
            Assert.Equal(ActionType.Modified, mapper.GetChangeType("Enable-Mailbox"));
        }

        [Fact]
        public void MailFolder_KeepsItsKeyFromOneSessionToTheNext()
        {
            var convert = typeof(SnapshotToDbProcessor).Assembly.GetType("Ellavan.O365.ExchangeOnline.StateInTime.ExchangeOnlineObjectConverter")
                .GetMethod("Convert", BindingFlags.Static | BindingFlags.NonPublic, null, new[] { typeof(MailFolder), typeof(IConfRepSession), typeof(IConfRepItem) }, null);
            var folder = new MailFolder(new MailboxFolder { ObjectId = "AAMkAGI2TInbox", DisplayName = "Inbox" }, new Mailbox(new PSMailbox { ExchangeObjectId = Guid.NewGuid() }), "Inbox", "Inbox");
            string KeyIn(DateTime session) => ((IConfRepObject)convert.Invoke(null, new object[] { folder, new ConfRepSession { SessionDate = session }, new ConfRepItem("item") })).ObjectGUID;

            Assert.Equal(KeyIn(new DateTime(2026, 1, 1)), KeyIn(new DateTime(2026, 1, 2)));
        }
    }
}
