using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Management.Automation;
using Ellavan.ADA.ExchangeServer;
using Ellavan.O365.MailboxPermissions;
using Ellavan.O365.MailboxPermissions.Models;
using Ellavan.O365.MailboxPermissions.Parsers;
using Ellavan.O365.MailboxPermissions.Snapshot;
using Xunit;

namespace Security.Tests
{
    public class P115MailboxPermissionsTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "p115-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        private PermissionsSnapshotPathManager Paths()
        {
            var paths = new PermissionsSnapshotPathManager(dir, new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc));
            Directory.CreateDirectory(paths.GetSnapshotDirectoryPath());
            return paths;
        }

        [Fact]
        public void MailboxSnapshot_FindsStoredMailboxesByEachId_AndJoinsSendAsGrants()
        {
            var paths = Paths();
            var exchangeId = Guid.NewGuid();
            var directoryId = Guid.NewGuid();
            using (var writer = new MailboxStorageFactory().CreateWriter(paths.GetMailboxResultPath()))
            {
                writer.Append(new PSMailbox { Identity = "ann", Name = "ann", OwnerUPN = "ann@contoso.test", Sid = "S-1-5-21-1-2-3-1001", ExchangeObjectId = exchangeId, ExternalDirectoryObjectId = directoryId, Guid = Guid.NewGuid() });
                writer.Append(new PSMailbox { Identity = "bob", Name = "bob", OwnerUPN = "bob@contoso.test", Sid = "S-1-5-21-1-2-3-1002", ExchangeObjectId = Guid.NewGuid(), ExternalDirectoryObjectId = Guid.NewGuid(), Guid = Guid.NewGuid() });
                writer.Commit();
            }

            var snapshot = new ExchangeOnlineSnapshot(paths);
            try
            {
                snapshot.RecipientPermissions.Append(new PSRecipientPermission { Identity = "ann", Trustee = "bob@contoso.test", AccessRights = "SendAs" });

                Assert.Equal("ann", snapshot.Mailboxes.FindByObjectId(exchangeId).Info.Name);
                Assert.Equal("ann", snapshot.Mailboxes.FindByObjectId(directoryId).Info.Name);
                Assert.Equal("bob", snapshot.Mailboxes.FindBySid("S-1-5-21-1-2-3-1002").Info.Name);
                Assert.True(snapshot.Mailboxes.ContainsUpn("bob@contoso.test"));
                Assert.Null(snapshot.Mailboxes.FindByObjectId(Guid.NewGuid()));
                Assert.Equal("bob@contoso.test", snapshot.Mailboxes.FindByIdentity("ann").SendAs.Single().Trustee);
                Assert.Equal(2, snapshot.Mailboxes.Count());
            }
            finally
            {
                snapshot.Dispose();
            }
        }

        [Fact]
        public void SecurityPrincipals_KeepOnePerIdentity_AndFollowAnUpdatedDirectoryId()
        {
            var snapshot = new ExchangeOnlineSnapshot(Paths());
            try
            {
                var exchangeId = Guid.NewGuid();
                var principal = new PSSecurityPrincipal { Identity = "sales", Name = "sales", Sid = "S-1-5-21-1-2-3-2001", ExchangeObjectId = exchangeId };
                Assert.True(snapshot.SecurityPrincipals.TryAppend(principal));
                Assert.False(snapshot.SecurityPrincipals.TryAppend(new PSSecurityPrincipal { Identity = "sales", ExchangeObjectId = Guid.NewGuid() }));

                var directoryId = Guid.NewGuid();
                Assert.False(snapshot.SecurityPrincipals.ContainsByExternalId(directoryId));
                snapshot.SecurityPrincipals.UpdateExternalByExchangeId(directoryId, exchangeId);

                Assert.True(snapshot.SecurityPrincipals.FindByObjectId(directoryId, out var found));
                Assert.Equal(exchangeId, found.ExchangeObjectId);
                Assert.Equal("sales", snapshot.SecurityPrincipals.FindBySecurityIdentifier(new System.Security.Principal.SecurityIdentifier("S-1-5-21-1-2-3-2001")).Name);
                Assert.Single(snapshot.SecurityPrincipals);
            }
            finally
            {
                snapshot.Dispose();
            }
        }

        [Fact]
        public void PermissionParser_SplitsRights_AndRejectsAnUnknownRight()
        {
            var parser = new ExchangeOnlineModuleMailboxPermissionParser();
            PSObject Row(string rights) => new PSObject(new
            {
                IsOwner = false, MailboxIdentity = "ann", User = "bob", InheritanceType = "All", IsInherited = true,
                AccessRights = new PSObject(new ArrayList { rights }), Deny = new SwitchParameter(true)
            });

            var permission = parser.Parse(new[] { Row("FullAccess, ReadPermission") }).Single();

            Assert.Equal(new[] { MailboxAccessRight.FullAccess, MailboxAccessRight.ReadPermission }, permission.AccessRights);
            Assert.True(permission.Deny);
            Assert.Equal("bob", permission.User);
            Assert.Throws<ArgumentException>(() => parser.Parse(new[] { Row("SendAs") }).ToList());
        }

        [Fact]
        public void RecipientWriter_FillsTheExchangeIdMap_SoARecipientIsFoundByItsObjectId()
        {
            var path = Paths().GetRecipientPath();
            var exchangeId = Guid.NewGuid();
            using (var writer = new RecipientStorageFactory().CreateWriter(path))
            {
                writer.Append(new PSRecipient { Name = "ann", PrimarySmtpAddress = "ann@contoso.test", Sid = "S-1-5-21-1-2-3-1001", ExchangeObjectId = exchangeId });
                writer.Commit();
            }

            var recipients = new RecipientSnapshot(path);
            try
            {
                Assert.Equal("ann", recipients.FindByExchangeObjectId(exchangeId).Name);
                Assert.Null(recipients.FindByExchangeObjectId(Guid.NewGuid()));
            }
            finally
            {
                recipients.Dispose();
            }
        }
    }
}
