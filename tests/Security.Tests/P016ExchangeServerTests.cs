using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using Ellavan.ADA.ExchangeServer;
using Ellavan.ADA.ExchangeServer.AdminAuditLog;
using Ellavan.ADA.ExchangeServer.MailboxAuditLog;
using Ellavan.Common.Powershell;
using Xunit;

namespace Security.Tests
{
    public class P016ExchangeServerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "P016-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        /// <summary>Hands out commands that return the given rows, or fail when none are given.</summary>
        private sealed class Connection : IPowershellConnection
        {
            private readonly PSObject[] rows;
            public readonly List<Command> Commands = new List<Command>();
            public Connection(params PSObject[] rows) { this.rows = rows; }
            public PowershellConnectionState State => PowershellConnectionState.Open;
            public string Server => "exch01";
            public TimeSpan ConnectionTimeout => TimeSpan.Zero;
            public void Open() { }
            public IPowershellCommand CreateCommand()
            {
                var command = new Command(rows);
                Commands.Add(command);
                return command;
            }
            public void Dispose() { }
        }

        private sealed class Command : IPowershellCommand
        {
            private readonly PSObject[] rows;
            public Command(PSObject[] rows) { this.rows = rows; }
            public string CommandText { get; set; }
            public bool IsScript { get; set; }
            public TimeSpan CommandTimeout { get; set; }
            public IList<PowershellCommandParameter> Parameters { get; } = new List<PowershellCommandParameter>();
            public ICollection<PSObject> Execute()
            {
                if (rows.Length == 0)
                    throw new RemoteException("The term '" + CommandText + "' is not recognized.");
                return rows;
            }
            public void Dispose() { }
        }

        private static PSObject Entry(string identity, DateTime runDate)
        {
            return new PSObject(new { Identity = identity, CmdletName = "Set-Mailbox", RunDate = runDate, Caller = "admin", Succeeded = "True" });
        }

        [Fact]
        public void AdminAuditLog_CollectsUpToThePreviousRunsEntry_AndReadsItBackFromTheRepository()
        {
            var previous = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
            var connection = new Connection(Entry("e2", previous.AddMinutes(2)), Entry("e1", previous.AddMinutes(1)), Entry("e0", previous));

            new AdminAuditLogCollector(dir, previous, "e0", connection).CollectEvents();

            Assert.Equal("Search-AdminAuditLog", connection.Commands.Single().CommandText);
            Assert.Single(Directory.GetFiles(dir));
            using (var reader = new AdminAuditLogRepositoryReader(dir))
            {
                var first = reader.Read();
                var second = reader.Read();
                Assert.Equal(new[] { "e2", "e1" }, new[] { first.Identity, second.Identity });
                Assert.Equal("Set-Mailbox", first.Cmdlet);
                Assert.Equal(previous.AddMinutes(2), first.RunDate);
                Assert.Null(reader.Read());
            }
        }

        [Fact]
        public void AdminAuditLog_FailedSearch_ThrowsAdminAuditLogException_AndLeavesNoFiles()
        {
            var collector = new AdminAuditLogCollector(dir, DateTime.MinValue, null, new Connection());

            var error = Assert.Throws<AdminAuditLogException>(() => collector.CollectEvents());

            Assert.IsType<RemoteException>(error.InnerException);
            Assert.Empty(Directory.GetFiles(dir));
        }

        [Fact]
        public void GetSpecificMailbox_ParsesTheExchangeRow_WithTheAddressFallbackAndAgeLimit()
        {
            var row = new PSObject(new
            {
                Guid = Guid.NewGuid(),
                ExchangeObjectId = Guid.NewGuid().ToString(),
                Identity = "jdoe",
                PrimarySmtpAddress = "",
                WindowsEmailAddress = "jdoe@contoso.test",
                RecipientTypeDetails = "UserMailbox",
                AuditLogAgeLimit = "90.00:00:00"
            });
            var connection = new Connection(row);

            var mailbox = MailboxEnumeratorUtils.GetSpecificMailbox(connection, "jdoe", true).Single();

            Assert.Equal("jdoe@contoso.test", mailbox.PrimarySmtpAddress);
            Assert.Equal(90, mailbox.AuditLogAgeLimit);
            Assert.True(MailboxEnumeratorUtils.IsSupportedMailboxType(mailbox));
            Assert.Contains(connection.Commands.Single().Parameters, p => p.Name == "RecipientTypeDetails");
        }

        [Fact]
        public void MailboxAuditRepository_FindsTheFilesItNames_AndReturnsTheLatestStatFiles()
        {
            Directory.CreateDirectory(dir);
            var manager = new MailboxAuditLogRepositoryManager(dir);
            var from = new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc);
            File.WriteAllText(manager.ConstructDataFilePath(from, from.AddHours(1), from.AddHours(2)), "");
            File.WriteAllText(manager.ConstructStatFilePath(from, from.AddHours(1), from.AddHours(2)), "");
            string latest = manager.ConstructStatFilePath(from.AddHours(1), from.AddHours(3), from.AddHours(4));
            File.WriteAllText(latest, "");

            Assert.Equal(from.AddHours(2), manager.GetFiles().Single().TimeWritten);
            Assert.Equal(new[] { latest }, manager.GetLastStatFilesNames());
        }
        [Fact]
        public void ExchangeObjEnumerator_PagesTheGuidRange_AndHandsEveryRowToTheAction()
        {
            var connection = new Connection(new PSObject(new { Name = "a" }), new PSObject(new { Name = "b" }));
            var enumerator = new Ellavan.ADA.ExchangeServer.MailboxAuditLog.Powershell.ExchangeObjEnumerator("Get-Mailbox", "ExchangeGuid", 10);
            enumerator.SetFilterExpr("AuditEnabled -eq $true");
            var seen = new List<PSObject>();
            enumerator.AddAction(seen.Add);

            enumerator.ProcessObjects(connection);

            // One probe on the first tenth of the range, then the range in two halves.
            Assert.Equal(3, connection.Commands.Count);
            Assert.Equal(4, seen.Count);
            var filters = connection.Commands.Skip(1).Select(c => (string)c.Parameters.Single(p => p.Name == "Filter").Value).ToList();
            Assert.StartsWith("(ExchangeGuid -lt '", filters[0]);
            Assert.StartsWith("(ExchangeGuid -ge '", filters[1]);
            Assert.All(filters, f => Assert.EndsWith("-and (AuditEnabled -eq $true)", f));
            Assert.DoesNotContain("-lt", filters[1]);
        }
    }
}
