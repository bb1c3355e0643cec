using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Interop.Interfaces;
using Ellavan.O365.Teams.Changes.Delivery.AuditCore;
using Ellavan.O365.Teams.Changes.Delivery.Email;
using Ellavan.O365.Teams.Changes.Model;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Configuration.Model;
using Ellavan.O365.Teams.Common.Licenses;
using Ellavan.O365.Teams.Common.Logging.HealthLog;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 128 (Teams changes): the activity records a collector hands to the audit archive, the
    /// details written into them, and the summary e-mail of the changes with its send result.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P128TeamsChangesTests : AuditCoreTestBase
    {
        const int Busy = unchecked((int)0x80040703);

        [Fact]
        public void Send_PutsEveryRecordIntoTheAuditArchive()
        {
            var records = new List<IACNode> { Record("Added"), Record("Removed") };

            new ActivityRecordsSender(new AuditArchiveSettings(), CancellationToken.None).Send(records);

            var file = Directory.GetFiles(Path.Combine(DataFolder, "AuditArchive")).Single();
            Assert.Equal(2, File.ReadAllLines(file).Length);
        }

        [Fact]
        public void Proxy_RetriesOnlyWhenTheCoreIsBusy()
        {
            var settings = new AuditArchiveSettings();
            typeof(AuditArchiveSettings).GetProperty("RetryCount").SetValue(settings, 2);

            var busyOnce = new FakeWriter(Busy);
            new AuditArchiveWriterProxy(busyOnce, settings, CancellationToken.None).PutRecordsBulk(ACNodeFactory.CreateNode("RecordsBulk"));
            Assert.Equal(2, busyOnce.Calls);

            var failing = new FakeWriter(unchecked((int)0x80004005));
            var proxy = new AuditArchiveWriterProxy(failing, settings, CancellationToken.None);
            Assert.Throws<Hrx>(() => proxy.PutRecordsBulk(ACNodeFactory.CreateNode("RecordsBulk")));
            Assert.Equal(1, failing.Calls);
            Assert.True(proxy.IsCoreServiceBusyError(new Hrx(Busy)));
            Assert.False(proxy.IsCoreServiceBusyError(new Exception("busy", new Hrx(Busy))));
        }

        [Fact]
        public void AddDetail_WritesEachDetailKindInItsOwnShape()
        {
            var details = ACNodeFactory.CreateNode("ExtendedGeneralInformation");

            ActivityRecordNodeHelper.AddDetail(details, new DynamicPropertyChange("Visibility", "Private", null));
            ActivityRecordNodeHelper.AddDetail(details, new PropertyChange("DisplayName", null, "Sales", "Name"));
            ActivityRecordNodeHelper.AddDetail(details, new PropertyMultipleChange("Members", "bob", "ann"));

            var nodes = details.Children;
            // A dynamic change is a PropertyChange too, but keeps its own node; a missing value is left off.
            Assert.Equal("DynamicParameter", nodes[0].NodeType);
            Assert.Equal("Private", nodes[0].GetAttributeString("OldValue"));
            Assert.False(nodes[0].AttributeExists("NewValue"));
            // A plain property change always carries both values, null as empty.
            Assert.Equal("PropertyChange", nodes[1].NodeType);
            Assert.Equal("Name", nodes[1].GetAttributeString("Name"));
            Assert.Equal("", nodes[1].GetAttributeString("OldValue"));
            Assert.Equal("ann", nodes[2].GetAttributeString("AddedValue"));
            Assert.Equal("bob", nodes[2].GetAttributeString("RemovedValue"));
            Assert.Throws<NotImplementedException>(() => ActivityRecordNodeHelper.AddDetail(details, null));
        }

        [Fact]
        public void SummaryEmail_ChunksChangesCountsActionsAndReadsTheResult()
        {
            var generator = new EmailGenerator(EmailType.Summaries, "plan-1", new License { LicenseType = "Subscription" }, new SummaryNotification(), CompletionCode.Warning, DataFolder);
            var client = new FakeEmailClient();
            var sender = new EmailSender(generator);
            sender.SetClient(client);
            var changes = new[] { Change(ActionType.Added), Change(ActionType.Added), Change(ActionType.Removed), Change(ActionType.AddFailed) };

            var result = sender.SendEmail(changes, CancellationToken.None);

            Assert.Equal(new uint[] { 2, 2 }, client.Chunks.ToArray());
            Assert.Equal("Warning", generator.SummaryDataNode.GetAttributeString("CompletionCode"));
            var counts = generator.SummaryDataNode.GetChildByName("Summaries").GetChildByName("Actions").Children
                .ToDictionary(n => n.GetAttributeString("Action"), n => n.GetAttributeUInt32("Count"));
            Assert.Equal(2u, counts["Added"]);
            Assert.Equal(1u, counts["Removed"]);
            Assert.Equal(0u, counts["Moved"]);
            Assert.True(client.ReadEmailsFromServer);

            // One recipient failed, one got it: the send counts as a warning and is not retried.
            Assert.Equal(SendStatus.Error, result.Status);
            Assert.Equal(new[] { "bad@x.test" }, result.RecepientsStatus.Where(r => r.Error != null).Select(r => r.Address));
            var log = new FakeHealthLog();
            Assert.Equal(CompletionCode.Warning, result.ProcessResult(log, out bool mayRetry));
            Assert.False(mayRetry);
            Assert.Single(log.Events);
        }

        [Fact]
        public void SendResult_FailuresBecomeErrors()
        {
            var log = new FakeHealthLog();
            var client = new FakeEmailClient { Status = "Busy" };
            var sender = new EmailSender(new EmailGenerator(EmailType.Summaries, "plan-1", new License { LicenseType = "Subscription" }, new SummaryNotification(), CompletionCode.Success, DataFolder));
            sender.SetClient(client);

            var busy = sender.SendEmail(CancellationToken.None);
            Assert.Equal(SendStatus.Busy, busy.Status);
            Assert.Equal(CompletionCode.Error, busy.ProcessResult(log, out bool mayRetry));
            Assert.True(mayRetry);

            client.Status = "Strange";
            Assert.Equal(CompletionCode.Error, sender.SendEmail(CancellationToken.None).ProcessResult(log, out mayRetry));
            Assert.False(mayRetry);

            client.Status = "Accepted";
            Assert.Equal(CompletionCode.Success, sender.SendEmail(CancellationToken.None).ProcessResult(log, out mayRetry));
            Assert.Equal(2, log.Events.Count);
        }

        static IACNode Record(string action)
        {
            var node = ACNodeFactory.CreateNode("ActivityRecord");
            node.SetAttribute("Action", action);
            return node;
        }

        static IACNode Change(ActionType action)
        {
            var node = ACNodeFactory.CreateNode("change");
            node.SetAttribute(EmailGenerator.AcNodeActionAttributeName, (int)action);
            return node;
        }

        sealed class FakeWriter : IAuditArchiveGenericWriter
        {
            readonly int error;
            public int Calls;
            public FakeWriter(int error) { this.error = error; }
            public string PutOneRecord(IACNode node) => throw new NotSupportedException();
            public IACNode MakeRecordsBulkContainer() => ACNodeFactory.CreateNode("RecordsBulk");
            public void PutRecordsBulk(IACNode containerNode)
            {
                if (Calls++ == 0 || error != Busy)
                    throw new Hrx(error);
            }
        }

        sealed class FakeEmailClient : IEmailNotificationClient
        {
            public readonly List<uint> Chunks = new List<uint>();
            public bool ReadEmailsFromServer;
            public string Status = "Error";
            public uint MaxChangesPerProcessingChunk() => 2;
            public void SetEmailSendingOptions(IACNode pCollectorData, IACNode pSummaryData) { }
            public void ReadEmailsFromConfigServer() => ReadEmailsFromServer = true;
            public void AddEmails(IACNode pEmails) { }
            public void AddChanges(IACNode pChanges) => Chunks.Add(pChanges.ChildCount);
            public void Send(out IACNode ppPutRecordResult)
            {
                ppPutRecordResult = ACNodeFactory.CreateNode("Result");
                ppPutRecordResult.SetAttribute("SendEmailResult", Status);
                var details = ppPutRecordResult.AddChild("SendEmailDetails");
                details.SetAttribute("good@x.test", "Succeeded");
                details.SetAttribute("bad@x.test", "Mailbox unavailable");
            }
            public void SendAsync(out IACNode ppPutRecordResult) => throw new NotSupportedException();
            public void Clear() { }
            public void Dispose() { }
        }

        sealed class FakeHealthLog : IHealthLog
        {
            public readonly List<EventInfo> Events = new List<EventInfo>();
            public void WriteEvent(EventInfo eventInfo) => Events.Add(eventInfo);
            public IReadOnlyDictionary<EventLevel, uint> GetLoggedEventsSummary() => new Dictionary<EventLevel, uint>();
        }
    }
}
