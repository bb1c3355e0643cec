using System;
using System.IO;
using Ellavan.ADA.Exchange.Configuration;
using Ellavan.ADA.Workflow.NativeChangeProviders;
using Ellavan.AuditCore;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 015 Exchange on-premises: the settings a scope item's collection runs on (ExchangeSettingsProvider),
    /// read from the configuration store: the scope item, the plan and the non-owner mailbox access part.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P015ExchangeTests : AuditCoreTestBase
    {
        static readonly Guid Plan = new Guid("15151515-1111-1111-1111-111111111111");
        static readonly Guid Scope = new Guid("15151515-2222-2222-2222-222222222222");
        const string Exchange = "{fd9992af-65f1-4a23-85ff-b5916c250a23}";

        static void Store(string path, string type, params string[] attributes)
        {
            var node = ACNodeFactory.CreateNode(path, type);
            for (int i = 0; i < attributes.Length; i += 2)
                node.SetAttribute(attributes[i], attributes[i + 1]);
            ConfigServerFactory.GetInstance().Store(node, EnumStoreMode.CreatePath);
        }

        string Seed()
        {
            var archive = Directory.CreateDirectory(Path.Combine(DataFolder, "archive")).FullName;
            string system = @"\\Configuration\ManagedObjects\" + Plan.ToString("B") + @"\AuditedSystems\" + Exchange;
            Store(@"\\Configuration\CommonSettings\AuditArchive", "", "AuditArchivePath", archive, "AuditArchiveUseCustomAccount", "false");
            Store(@"\\Configuration\CommonSettings\Emails", "", "ImplicitSsl", "false", "Port", "25", "SenderAddress", "a@corp.local",
                "SmtpAuthentication", "false", "SmtpServer", "smtp", "Ssl", "false");
            Store(@"\\Configuration\ManagedObjects\LongTermArchive", "LongTermArchive");
            Store(@"\\Configuration\ManagedObjects\" + Plan.ToString("B"), "ManagedObject", "name", "Plan15");
            Store(@"ManagedObjects\MetaInformation", "MetaInformation");
            Store(@"ManagedObjects\MetaInformation\Collectors\" + Exchange + @"\ReportingSettings", "", "DatabaseCollectorCode", "1");
            Store(@"ManagedObjects\ProductLicenseState", "ProductLicenseState");
            Store(@"ManagedObjects\ProductLicenseState\ProductLicenseState\RiskAssessment", "");
            Store(@"\\Configuration\ManagedObjects\" + Plan.ToString("B") + @"\SummaryNotification", "");
            Store(@"\\Configuration\ManagedObjects\" + Plan.ToString("B") + @"\ReportingSettings", "");
            Store(@"\\Configuration\CommonSettings\ReportingSettings", "");
            Store(system, "AuditedSystem", "Enabled", "true");
            Store(system + @"\ScopeItems\" + Scope.ToString("B"), "ScopeItem", "name", "corp.local", "type", "0");
            Store(system + @"\ScopeItems\" + Scope.ToString("B") + @"\AccountInfo", "AccountInfo", "UserName", @"corp\svc", "Password", "secret");
            Store(system + @"\ScopeItems\{15151515-3333-3333-3333-333333333333}", "ScopeItem", "name", "other.local", "type", "0");
            Store(system + @"\NOMBA", "", "Enable", "true");
            Store(system + @"\NOMBA\MailboxOwnersNotification", "", "Enable", "true", "NotifyOnlySelectedMailboxOwners", "true");
            Store(system + @"\NOMBA\MailboxOwnersNotification\SelectedMailboxOwners\a", "", "recipient", "a@corp.local");
            Store(system + @"\NOMBA\MailboxOwnersNotification\SelectedMailboxOwners\b", "", "recipient", "b@corp.local");
            return system;
        }

        [Fact]
        public void Configuration_ReadsTheScopeItemAndNombaSettings_IntoTheTaskInfo()
        {
            Seed();

            var settings = new ExchangeSettingsProvider(Plan, Scope).GetConfiguration();

            Assert.Equal("corp.local", settings.ScopeSettings.Name);
#pragma warning disable 612 // TaskInfo: the collectors still read it
            Assert.Equal(Plan, settings.TaskInfo.ContainerId);
#pragma warning restore 612
            Assert.True(settings.AuditSystemSettings.NonOwnerMailboxAccessAuditEnabled);
            Assert.True(settings.AuditSystemSettings.NombaMailboxOwnersNotificationEnabled);
            Assert.Equal(2, settings.AuditSystemSettings.NotifyUsersList.Count);
        }

        // 015's work item factory hands 026's builder its audited system's id, as 017's workflow manager hands it GP's:
        // each gets a snapshot change provider.
        [Fact]
        public void SnapshotChangeProvider_IsBuiltForTheExchangeAndGroupPolicySystems()
        {
            Seed();
            var settings = new ExchangeSettingsProvider(Plan, Scope).GetConfiguration();

#pragma warning disable 612 // TaskInfo: the collectors still read it
            Assert.NotNull(SnapshotChangeProviderBuilder.BuildSnapshotChangeProvider(settings.AuditSystemSettings.Id, settings.TaskInfo, null, settings));
            Assert.NotNull(SnapshotChangeProviderBuilder.BuildSnapshotChangeProvider(Ellavan.ADA.GroupPolicy.GroupPolicySettings.GroupPolicyAuditedSystemGuid, settings.TaskInfo, null, settings));
#pragma warning restore 612
        }

        [Fact]
        public void Configuration_WithoutAnOwnerNotificationNode_AuditsNonOwnerAccess_ButNotifiesNobody()
        {
            string system = Seed();
            ConfigServerFactory.GetInstance().DeleteByPath(system + @"\NOMBA\MailboxOwnersNotification");

            var settings = new ExchangeSettingsProvider(Plan, Scope).GetConfiguration();

            Assert.True(settings.AuditSystemSettings.NonOwnerMailboxAccessAuditEnabled);
            Assert.False(settings.AuditSystemSettings.NombaMailboxOwnersNotificationEnabled);
            Assert.False(settings.AuditSystemSettings.NombaNotifyOnlySelectedUsers);
            Assert.Empty(settings.AuditSystemSettings.NotifyUsersList);
        }
    }
}
