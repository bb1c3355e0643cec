using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Ellavan.ADA.ExchangeServer.MailboxAuditLog;
using Ellavan.O365.ExchangeAuditDataModel;
using Ellavan.O365.MailboxAudit.NodeConverters;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 114 Ellavan.O365.MailboxAudit: a mailbox audit log operation, as 016's parser reads it, turned into
    /// a change by 114's converter (its action, object type, path and send details), and the event's
    /// operation kept under 016's names in the XML the repository holds.
    /// </summary>
    public class P114MailboxAuditTests
    {
        static MailboxAuditLogEvent Event(string operation)
        {
            var e = new MailboxAuditLogEvent
            {
                Operation = MailboxAuditLogOperationParser.GetNombaEventType(operation),
                LogonUserDisplayName = "Jane Admin",
                MailboxResolvedOwnerName = "bob@contoso.com",
                ItemSubject = "Budget",
            };
            e.Mailbox.OwnerUpn = "bob@contoso.com";
            e.Folder.PathName = @"\Inbox";
            e.DestinationFolder.PathName = @"\Archive";
            return e;
        }

        [Theory]
        [InlineData("SendAs", ActionType.Sent, "Message", @"bob@contoso.com\InboxBudget", "SendAsUser")]
        [InlineData("SendOnBehalf", ActionType.Sent, "Message", @"bob@contoso.com\InboxBudget", "SendOnBehalfSmtpAddress")]
        [InlineData("FolderBind", ActionType.Read, "Folder", @"bob@contoso.com\Inbox", null)]
        [InlineData("MessageBind", ActionType.Read, "Message", @"bob@contoso.com\InboxBudget", null)]
        [InlineData("ModifySubjectOrBody", ActionType.Modified, "Message", @"bob@contoso.com\InboxBudget", null)]
        [InlineData("UpdateFolderPermissions", ActionType.Modified, "Message", @"bob@contoso.com\InboxBudget", null)]
        [InlineData("SomethingNew", ActionType.Read, "Mailbox", @"bob@contoso.com\Inbox", null)]
        public void Operation_GivesTheChangesActionObjectAndSendDetail(string operation, ActionType action, string objectType, string path, string sendKey)
        {
            var change = new MailboxAuditEventToMailboxEventChange().Convert(Event(operation)).Single();

            Assert.Equal(action, change.Action);
            Assert.Equal(objectType, change.ObjectType);
            Assert.Equal(path, change.ObjectPath);
            Assert.Equal("Jane Admin", change.Subject.Initiator);
            if (sendKey != null)
                Assert.Equal(new[] { "bob@contoso.com" }, change.ObjectProperties.Single(p => p.Key == sendKey).Values);
        }

        [Fact]
        public void Move_GivesOneChangePerSourceFolder_WithTheFoldersAsOldAndNewValue()
        {
            var e = Event("MoveToDeletedItems");
            e.SourceFolders.Add(new MailboxAuditLogFolder { PathName = @"\Inbox\Old" });

            var change = new MailboxAuditEventToMailboxEventChange().Convert(e).Single();

            Assert.Equal(ActionType.Moved, change.Action);
            Assert.Equal(@"bob@contoso.com\Inbox\Old", change.ObjectPath);
            var folder = change.ChangeDetails.Single();
            Assert.Equal(new[] { @"\Inbox" }, folder.PreviousValues);
            Assert.Equal(new[] { @"\Archive" }, folder.CurrentValues);
        }

        [Fact]
        public void Xml_KeepsTheOperationUnder016sName()
        {
            var e = Event("SendAs");
            var serializer = new XmlSerializer(typeof(MailboxAuditLogEvent));
            var text = new StringWriter();
            serializer.Serialize(text, e);

            Assert.Contains("Operation=\"etSendAs\"", text.ToString());
            var back = (MailboxAuditLogEvent)serializer.Deserialize(new StringReader(text.ToString()));
            Assert.Equal(MailboxAuditLogEvent.EventType.SendAsDelegate, back.Operation);
        }
    }
}
