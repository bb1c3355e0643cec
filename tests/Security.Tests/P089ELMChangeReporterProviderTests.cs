using System;
using System.IO;
using System.Linq;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.ELMChangeReporterProvider;
using ELMLib;
using Microsoft.ManagementConsole;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 089 ELM change reporter, loaded as the console loads a provider (its class found through
    /// IChangeReporterProviderInterfaces) and driven through a ProviderReference on one managed object.
    /// The product's install folder (HKLM\SOFTWARE\EllaVan\Event Log Manager) is the test's folder.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P089ELMChangeReporterProviderTests : AuditCoreTestBase
    {
        class InstalledProvider : ChangeReporterProvider
        {
            public string InstallPath;
            protected override string GetProviderInstallPath() => InstallPath;
        }

        readonly InstalledProvider provider;
        readonly ProviderReference reference;

        public P089ELMChangeReporterProviderTests()
        {
            provider = new InstalledProvider { InstallPath = Path.Combine(DataFolder, "install") };
            var configurator = new ChangeReporterConfigurator();
            configurator.Configuration.Settings.RepositorySettings.StoreDataPath = Path.Combine(DataFolder, "store") + Path.DirectorySeparatorChar;
            configurator.Configuration.Settings.SMTPSettings.ServerName = "mail.corp.local";
            var managedObject = new ManagedObject { Name = "servers", DisplayName = "Servers" };
            managedObject.SharedProviderConfiguration = "<ComputerCollection><Computer Platform=\"Windows\" Name=\"srv1\" />" +
                "<Computer Platform=\"Linux\" Name=\"box1\" /><Computer Platform=\"Windows\" Name=\"srv2\" /></ComputerCollection>";
            reference = new ProviderReference(configurator, provider, managedObject) { ProviderOrder = 70 };
            configurator.MetaProviders["ELM"] = reference;
            reference.ProviderConfiguration = "<ELMConfiguration><EnableProvider>true</EnableProvider><MailAddresses>" +
                "<MailAddress>a@corp.local</MailAddress><MailAddress Checked=\"false\">off@corp.local</MailAddress></MailAddresses>" +
                "<UseAgents>true</UseAgents></ELMConfiguration>";
        }

        [Fact]
        public void ScheduledTaskStoresTheTaskWithTheSupportedComputersAndCheckedRecipients()
        {
            var loaded = typeof(ChangeReporterProvider).Assembly.GetTypes()
                .Single(t => !t.IsAbstract && typeof(IChangeReporterProviderInterfaces).IsAssignableFrom(t));
            Assert.Equal(typeof(ChangeReporterProvider), loaded);

            IChangeReporterProviderInterfaces interfaces = provider;
            var task = interfaces.Provider.ScheduleTask(reference);

            Assert.EndsWith("_(Management_Console_servers)", task.Name);
            Assert.EndsWith("ELMScheduleTask.exe\" \"servers\"", task.Parameters);
            var info = TaskInfo.Load("servers");
            Assert.Equal(new[] { "srv1", "srv2" }, info.Computers.Select(c => c.Name));
            Assert.Equal(new[] { "a@corp.local" }, info.SmtpSettings.Emails);
            Assert.Equal("mail.corp.local", info.SmtpServer);
            Assert.True(info.UseAgents);
        }

        [Fact]
        public void DisableAllRulesActionSwitchesOffTheRulesAndTheirFilters()
        {
            var rules = new RuleCollection(Path.Combine(provider.ProviderRulesFolderPath, "servers"));
            foreach (var name in new[] { "Logons", "Errors" })
            {
                var rule = new Rule { Name = name, Type = RuleType.ELMRule };
                rule.IncludingFilters.Add(new Filter { Name = name });
                rules.Add(rule);
            }
            rules.Add(Rule.GetDefaultArchivingRule());

            var nodes = (ScopeNodeCollection)((IChangeReporterProviderInterfaces2)provider).Provider.SnapInNodes(reference, null);
            var rulesNode = nodes[1];
            rulesNode.Expand();
            Assert.Equal(new[] { "Logons", "Errors" }, rulesNode.Children.Select(n => n.DisplayName));
            ((Microsoft.ManagementConsole.Action)rulesNode.ActionsPaneItems[1]).Trigger();

            var saved = new RuleCollection(Path.Combine(provider.ProviderRulesFolderPath, "servers"));
            Assert.False(saved.Enabled);
            Assert.All(saved.Where(r => r.Type == RuleType.ELMRule), r => Assert.False(r.IncludingFilters.Single().Enabled));
            Assert.True(saved.Single(r => r.Type == RuleType.Archiving).Enabled);
        }

        [Fact]
        public void ElmIsNoFullVersionWithoutItsLicence()
        {
            Assert.False(ProductInfo.GetProductInfo().IsFullVersion);
        }

        [Fact]
        public void RulePageListsTheRulesFiltersAndRecipients()
        {
            var rule = new Rule { Name = "Logons", Type = RuleType.ELMRule, AdminEmails = { "a@corp.local" } };
            rule.IncludingFilters.Add(new Filter { Name = "Logons" });
            var page = new EditFiltersUserControl();
            page.InitializeEditFiltersUserControl(rule);
            var listed = page.Controls.OfType<System.Windows.Forms.ListView>().SelectMany(l => l.Items.Cast<System.Windows.Forms.ListViewItem>()).Select(i => i.Text);
            Assert.Equal(new[] { "Logons", "a@corp.local" }, listed.OrderBy(t => t, StringComparer.Ordinal));
        }
    }
}
