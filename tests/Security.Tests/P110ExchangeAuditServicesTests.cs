using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Xml.Serialization;
using Ellavan.ADA.ExchangeServer;
using Ellavan.AuditCore;
using Ellavan.ADA.ExchangeServer.MailboxAuditLog;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Powershell;
using Ellavan.O365.ExchangeAuditServices.AdminAuditLog;
using Ellavan.O365.ExchangeAuditServices.MailboxAudit;
using Ellavan.O365.ExchangeAuditServices.MailboxAudit.EventWriter;
using Ellavan.O365.ExchangeAuditServices.MailboxAudit.Filters;
using Xunit;

namespace Security.Tests
{
    [Collection("AuditCoreData")]
    public class P110ExchangeAuditServicesTests : AuditCoreTestBase
    {
        // The Exchange Online audited system.
        private static readonly Guid Plan = Guid.NewGuid(), AuditedSystem = new Guid("599052be-ebda-469f-a842-d3d64aeb294d");
        private readonly string dir;

        public P110ExchangeAuditServicesTests()
        {
            dir = Directory.CreateDirectory(Path.Combine(DataFolder, "archive")).FullName;
        }

        /// <summary>An Exchange Online scope item of a monitoring plan, in the configuration store.</summary>
        private static Guid StoreScope(string userName)
        {
            var scope = Guid.NewGuid();
            Store(@"\\Configuration\CommonSettings\AuditArchive", "", "AuditArchivePath", Path.GetTempPath(), "AuditArchiveUseCustomAccount", "false");
            Store(@"\\Configuration\CommonSettings\Emails", "", "ImplicitSsl", "false", "Port", "25", "SenderAddress", "a@corp.local",
                "SmtpAuthentication", "false", "SmtpServer", "smtp", "Ssl", "false");
            Store(@"\\Configuration\ManagedObjects\LongTermArchive", "LongTermArchive");
            Store(@"ManagedObjects\MetaInformation", "MetaInformation");
            Store(@"ManagedObjects\MetaInformation\Collectors\" + AuditedSystem.ToString("N") + @"\ReportingSettings", "", "DatabaseCollectorCode", "1");
            Store(@"ManagedObjects\ProductLicenseState", "ProductLicenseState");
            Store(@"ManagedObjects\ProductLicenseState\ProductLicenseState\RiskAssessment", "");
            Store(@"\\Configuration\ManagedObjects\" + Plan.ToString("N") + @"\SummaryNotification", "");
            Store(@"\\Configuration\ManagedObjects\" + Plan.ToString("N") + @"\ReportingSettings", "");
            Store(@"\\Configuration\CommonSettings\ReportingSettings", "");
            string system = @"\\Configuration\ManagedObjects\" + Plan.ToString("N") + @"\AuditedSystems\" + AuditedSystem.ToString("N");
            Store(@"\\Configuration\ManagedObjects\" + Plan.ToString("N"), "ManagedObject");
            Store(system, "AuditedSystem");
            Store(system + @"\ScopeItems\" + scope.ToString("N"), "ScopeItem", "name", "contoso", "type", "0");
            Store(system + @"\ScopeItems\" + scope.ToString("N") + @"\AccountInfo", "AccountInfo", "UserName", userName, "Password", "secret");
            return scope;
        }

        private static void Store(string path, string type, params string[] attributes)
        {
            var node = ACNodeFactory.CreateNode(path, type);
            for (int i = 0; i < attributes.Length; i += 2)
                node.SetAttribute(attributes[i], attributes[i + 1]);
            ConfigServerFactory.GetInstance().Store(node, EnumStoreMode.CreatePath);
        }

        /// <summary>Answers each command with the rows of the first key its text contains; a key
        /// with no rows fails remotely, as Exchange Online does for an unknown mailbox.</summary>
        private sealed class Connection : IPowershellConnection
        {
            private readonly Dictionary<string, PSObject[]> answers;
            public readonly List<string> Commands = new List<string>();
            public Connection(Dictionary<string, PSObject[]> answers) { this.answers = answers; }
            public PowershellConnectionState State => PowershellConnectionState.Open;
            public string Server => "outlook.office365.com";
            public TimeSpan ConnectionTimeout => TimeSpan.Zero;
            public void Open() { }
            public IPowershellCommand CreateCommand() { return new Command(this); }
            public void Dispose() { }

            private sealed class Command : IPowershellCommand
            {
                private readonly Connection owner;
                public Command(Connection owner) { this.owner = owner; }
                public string CommandText { get; set; }
                public bool IsScript { get; set; }
                public TimeSpan CommandTimeout { get; set; }
                public IList<PowershellCommandParameter> Parameters { get; } = new List<PowershellCommandParameter>();
                public ICollection<PSObject> Execute()
                {
                    owner.Commands.Add(CommandText);
                    var key = owner.answers.Keys.FirstOrDefault(k => CommandText.Contains(k));
                    if (key == null)
                        return new PSObject[0];
                    var rows = owner.answers[key];
                    if (rows.Length == 0)
                        throw new PowershellCommandException(new Exception[] { new RemoteException("The operation couldn't be performed because object '" + key + "' couldn't be found.") });
                    return rows;
                }
                public void Dispose() { }
            }
        }

        private sealed class Logger : ILogger
        {
            public readonly List<ServiceRecord> Records = new List<ServiceRecord>();
            public void LogRecord(ServiceRecord record) { Records.Add(record); }
        }

        private sealed class NoBookmark : IMailboxEventBookmarkProvider, IEventBookmarkProvider
        {
            public EventBookmark ProvideBookmark(Guid mailboxId) { return new EventBookmark(); }
            public EventBookmark ProvideBookmark() { return new EventBookmark { EventDateTime = new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc) }; }
        }

        /// <summary>A mailbox audit record identity carrying the given item counter (72-byte form).</summary>
        private static string Identity(long counter)
        {
            var bytes = new byte[72];
            bytes[0] = 70;
            for (int i = 0; i < 6; i++)
                bytes[2 + 62 + i] = (byte)(counter >> (8 * (5 - i)));
            return Convert.ToBase64String(bytes);
        }

        /// <summary>A row as the search script returns it: the event serialized as XML.</summary>
        private static PSObject Row(long counter, DateTime lastAccessed, string logonType, string result = "Succeeded")
        {
            var evt = new MailboxAuditLogEvent
            {
                Identity = Identity(counter),
                LastAccessed = lastAccessed,
                LogonType = logonType,
                OperationResult = result,
                Operation = MailboxAuditLogEvent.EventType.etMessageOpen
            };
            var writer = new StringWriter();
            new XmlSerializer(typeof(MailboxAuditLogEvent)).Serialize(writer, evt);
            return new PSObject(writer.ToString());
        }

        private static PSMailbox Mailbox(string type, string upn)
        {
            return new PSMailbox { Guid = Guid.NewGuid(), DisplayName = upn, PrimarySmtpAddress = upn, OwnerUPN = upn, Type = type };
        }

        [Fact]
        public void MailboxAudit_SavesOnlyNonOwnerEvents_SkipsFailedAndFilteredMailboxes()
        {
            var now = DateTime.UtcNow;
            var user = Mailbox("UserMailbox", "ann@contoso.com");
            var group = Mailbox("UserMailbox", "team@contoso.com");
            var failing = Mailbox("UserMailbox", "bob@contoso.com");
            var shared = Mailbox("SharedMailbox", "desk@contoso.com");
            var connection = new Connection(new Dictionary<string, PSObject[]>
            {
                [user.Guid.ToString()] = new[]
                {
                    Row(4, now.AddHours(-1), "Delegate"),
                    Row(3, now.AddHours(-2), "Owner"),
                    Row(2, now.AddHours(-3), "Delegate", "AccessDenied"),
                    Row(1, now.AddHours(-4), "Admin"),
                },
                [group.Guid.ToString()] = new[] { Row(7, now.AddHours(-1), "Delegate") },
                [failing.Guid.ToString()] = new PSObject[0],
            });
            var settings = new MailboxAuditLogCollectorSettings
            {
                ManagedObject = "contoso.com",
                ManagedObjectGuid = Guid.NewGuid(),
                ShortTermArchivePath = dir,
                EventCountPerAdevtFile = 1000,
                InitialCollectionGap = 7
            };
            var logger = new Logger();
            var worker = new ExchangeWorker(logger, settings, connection, new Office365GroupsFilter(new[] { "TEAM@contoso.com" }), new NoBookmark(),
                new MailboxTypeFilter(new string[0]));

            var trace = new StringWriter();
            var listener = new TextWriterTraceListener(trace);
            Trace.Listeners.Add(listener);
            try
            {
                worker.BeforeEnumerationAction();
                foreach (var mailbox in new[] { user, group, failing, shared })
                    worker.EnumerationAction(mailbox);
                worker.AfterEnumerationAction();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            // Only user mailboxes are searched, and one that fails remotely does not stop the others.
            Assert.DoesNotContain(connection.Commands, c => c.Contains(shared.Guid.ToString()));
            Assert.Contains(connection.Commands, c => c.Contains(failing.Guid.ToString()));
            Assert.Empty(logger.Records);
            // Owner logons, denied access and the group mailbox's events are left out: two are saved.
            // The data file is compressed by P/Invoke into the product's zLibArchiver.dll, which fails
            // here: then neither the data file nor its stat file (the mailboxes' bookmarks) is kept.
            Assert.Contains("Saving events : 2", trace.ToString());
            Assert.Contains("zLibArchiver", trace.ToString());
            var path = new MailboxAuditLogRepositoryPathManager(settings.ManagedObjectGuid, dir).GetBaseManagedObjectPath();
            Assert.Empty(Directory.GetFiles(path));
        }

        private static PSObject AdminEntry(string identity, DateTime runDate)
        {
            return new PSObject(new { Identity = identity, CmdletName = "Set-Mailbox", RunDate = runDate, Caller = "admin@contoso.com", Succeeded = "True" });
        }

        [Fact]
        public void AdminAudit_RecordsTheTenantAndCollectsFromTheBookmark_OrStopsWithoutTheTenantName()
        {
            var account = new AccountInfo { UserName = "admin@contoso.com" };
            var bookmark = new NoBookmark().ProvideBookmark().EventDateTime;
            var moId = StoreScope(account.UserName);
            var connection = new Connection(new Dictionary<string, PSObject[]>
            {
                ["Get-OrganizationConfig"] = new[] { new PSObject(new { Name = "contoso.onmicrosoft.com" }) },
                ["Search-AdminAuditLog"] = new[] { AdminEntry("e2", bookmark.AddMinutes(2)), AdminEntry("e1", bookmark.AddMinutes(1)) },
            });

            AdminAuditLogFactory.CreateAuditLogCollector(account, moId, dir, connection, new NoBookmark()).CollectEvents();

            Assert.Contains("<AccountName>admin@contoso.com</AccountName>", File.ReadAllText(Path.Combine(dir, "tenant_accounts.xml")));
            Assert.Contains("contoso.onmicrosoft.com", File.ReadAllText(Path.Combine(dir, "tenant_accounts.xml")));
            var reader = AdminAuditLogFactory.CreateAuditLogReader(moId, dir);
            Assert.Equal(new[] { "e2", "e1" }, new[] { reader.Read().Identity, reader.Read().Identity });
            ((IDisposable)reader).Dispose();

            // Another account whose tenant cannot be read collects nothing.
            var empty = new Connection(new Dictionary<string, PSObject[]> { ["Get-OrganizationConfig"] = new PSObject[] { new PSObject(new { Other = 1 }) } });
            var e = Assert.Throws<Exception>(() =>
                AdminAuditLogFactory.CreateAuditLogCollector(new AccountInfo { UserName = "ops@fabrikam.com" }, StoreScope("ops@fabrikam.com"), dir, empty, new NoBookmark()).CollectEvents());
            Assert.Contains("domain name", e.Message);
            Assert.DoesNotContain(empty.Commands, c => c.Contains("Search-AdminAuditLog"));
        }
    }
}
